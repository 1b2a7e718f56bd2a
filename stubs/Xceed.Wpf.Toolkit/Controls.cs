// Stand-in for the Extended WPF Toolkit controls (xmlns http://schemas.xceed.com/wpf/xaml/toolkit)
// that the package registry does not serve: plain TextBox-based controls with only the members
// this suite's views use.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box holding a whole number; Value is null while the text is no number, and is kept
    /// within Minimum and Maximum.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }

        public int? Value
        {
            get
            {
                int value;
                if (!int.TryParse(Text, out value))
                    return null;
                if (Minimum.HasValue && value < Minimum.Value)
                    return Minimum;
                if (Maximum.HasValue && value > Maximum.Value)
                    return Maximum;
                return value;
            }
            set { Text = value.HasValue ? value.Value.ToString() : string.Empty; }
        }
    }

    /// <summary>
    /// A text box with a hint; the hint is shown as its tool tip.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public object Watermark
        {
            get { return ToolTip; }
            set { ToolTip = value; }
        }
    }

    /// <summary>
    /// A read-only capable text box whose content is set as plain Text.
    /// </summary>
    public class RichTextBox : TextBox
    {
    }
}
