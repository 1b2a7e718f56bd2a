/*
 * Carries the glass availability flag that AeroGlass reports through its
 * GlassAvailabilityChangedEvent.
 */
using System;

namespace CALBETOR.Utilities.MVVM
{
    public class GlassAvailabilityEventArgs : EventArgs
    {
        public bool IsGlassAvailable { get; private set; }

        public GlassAvailabilityEventArgs(bool isGlassAvailable)
        {
            this.IsGlassAvailable = isGlassAvailable;
        }
    }
}
