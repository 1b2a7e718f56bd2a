/*
 * Unit tests for small helpers in the utilities library: clamping, a seedable shared random
 * source, a bounded value wrapper, property lookup from lambda expressions, a value cached per
 * call site, event helpers, and time and string conversions. Each test builds its own inputs, and
 * the random test resets the shared seed before it compares draws against a fresh Random.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CALBETOR.Utilities.Extensions;
using CALBETOR.Utilities.Language;
using CALBETOR.Utilities.Math;
using Xunit;

namespace CALBETOR.Tests.Utilities
{
    public class LanguageAndExtensionTests
    {
        [Fact]
        public void ClampKeepsValuesInRange()
        {
            Assert.Equal(5, MathHelper.Clamp(9, 1, 5));
            Assert.Equal(1, MathHelper.Clamp(-3, 1, 5));
            Assert.Equal(3, MathHelper.Clamp(3, 1, 5));
            // The bounds are inverted here (min 7, max 5), and the expected result is 7, so the
            // lower bound wins when the two conflict.
            Assert.Equal(7, MathHelper.Clamp(3, 7, 5));
        }

        [Fact]
        public void ThreadSafeRandomFollowsItsSeed()
        {
            var reference = new Random(1234);
            // The seed must be set before the draws. The helper is expected to yield the same
            // sequence as Random(1234), call for call, so Next and then Next(10, 20) must be drawn
            // in the same order as on the reference.
            ThreadSafeRandom.SetSeed(1234);
            Assert.Equal(reference.Next(), ThreadSafeRandom.Next());
            Assert.Equal(reference.Next(10, 20), ThreadSafeRandom.Next(10, 20));

            var items = new[] { "a", "b", "c" };
            Assert.Contains(ThreadSafeRandom.NextElement(items), items);
            // A probability of 0.0 must never give true and 1.0 must always give true.
            Assert.False(ThreadSafeRandom.NextBoolean(0.0));
            Assert.True(ThreadSafeRandom.NextBoolean(1.0));
            // With 200 fair flips, the chance of seeing only one value is 2 in 2^200, so both
            // values are expected.
            var flips = Enumerable.Range(0, 200).Select(i => ThreadSafeRandom.NextBoolean()).ToList();
            Assert.Contains(true, flips);
            Assert.Contains(false, flips);
        }

        [Fact]
        public void RangeableRefusesValuesOutsideItsBounds()
        {
            // The arguments are the initial value 5, the bounds 1 to 10 and the reset value 3, as
            // the assertions below read them back.
            var value = new Rangeable<int>(5, 1, 10, 3);
            // Assigning 10 succeeds, so the upper bound is inclusive.
            value.Value = 10;
            Assert.Throws<ArgumentOutOfRangeException>(() => value.Value = 11);
            // The rejected assignment of 11 leaves the earlier value 10 in place. The explicit
            // cast reads the current value.
            Assert.Equal(10, (int)value);
            Assert.Equal(3, value.ResetValue);
            // The bounds are checked at construction too: an initial value of 0 lies below the
            // minimum of 1 and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Rangeable<int>(0, 1, 10));
        }

        /// <summary>
        /// Person has one property, one field and one method, so the lookup can be tested against
        /// each kind of member.
        /// </summary>
        private class Person
        {
            public string Name { get; set; }
            public int Age;
            public string Describe() { return Name; }
        }

        [Fact]
        public void TypeHelperFindsPropertiesAndRejectsFieldsAndMethods()
        {
            Assert.Equal("Name", TypeHelper.GetPropertyInfo<Person, string>(p => p.Name).Name);
            Assert.Equal("Name", TypeHelper.GetPropertyInfo(new Person(), p => p.Name).Name);
            // A field access is rejected with ArgumentException rather than giving a null result.
            Assert.Throws<ArgumentException>(() => TypeHelper.GetPropertyInfo<Person, int>(p => p.Age));
            Assert.Throws<ArgumentException>(() => TypeHelper.GetPropertyInfo<Person, string>(p => p.Describe()));
            // Length is a property, but it belongs to string and is reached through Name, so only
            // a property taken directly from the parameter is accepted.
            Assert.Throws<ArgumentException>(() => TypeHelper.GetPropertyInfo<Person, int>(p => p.Name.Length));
            Assert.Throws<ArgumentNullException>(() => TypeHelper.GetPropertyInfo<Person, int>(null));
        }

        /// <summary>
        /// Both helpers have identical bodies but sit in different methods, so each has its own
        /// call site.
        /// </summary>
        private static int FirstValueAtThisCallSite(int value)
        {
            return new ConstStaticLocalVariable<int>(value).Value;
        }

        private static int FirstValueAtAnotherMethodsCallSite(int value)
        {
            return new ConstStaticLocalVariable<int>(value).Value;
        }

        [Fact]
        public void ConstStaticLocalVariableKeepsTheFirstValueOfItsCallSite()
        {
            // The second call passes 8 but gets back 7, the value stored by the first call at this
            // site.
            Assert.Equal(FirstValueAtThisCallSite(7), FirstValueAtThisCallSite(8));
            // The other site still holds nothing, so it stores and returns its own first value, 9.
            Assert.Equal(9, FirstValueAtAnotherMethodsCallSite(9));
        }

        [Fact]
        public void SafeInvokeRunsEveryHandlerThenThrowsTheirExceptions()
        {
            int calls = 0;
            // The first handler throws, yet the handlers after it must still run.
            EventHandler<EventArgs> handlers = (s, e) => { calls++; throw new InvalidOperationException("first"); };
            handlers += (s, e) => calls++;
            handlers += (s, e) => { calls++; throw new ArgumentException("third"); };

            // All three handlers run, and the two exceptions are gathered into one
            // AggregateException in invocation order.
            var error = Assert.Throws<AggregateException>(() => handlers.SafeInvoke(this, EventArgs.Empty));
            Assert.Equal(3, calls);
            Assert.Equal(new[] { "first", "third" }, error.InnerExceptions.Select(x => x.Message));

            // The non-generic EventHandler overload is checked as well; it raises the count from 3
            // to 4.
            EventHandler plain = (s, e) => calls++;
            plain.SafeInvoke(this, EventArgs.Empty);
            Assert.Equal(4, calls);
            ((EventHandler)null).SafeInvoke(this, EventArgs.Empty);
        }

        [Fact]
        public void WaitReturnsFalseWhenTheTimeoutRunsOut()
        {
            EventHandler<EventArgs> handler = (s, e) => { };
            var watch = Stopwatch.StartNew();
            // No one raises this handler, so Wait is expected to block for the whole timeout and
            // then return false.
            Assert.False(handler.Wait(TimeSpan.FromMilliseconds(100)));
            // Checking for 90 ms instead of 100 leaves room for the granularity of the timer.
            Assert.True(watch.ElapsedMilliseconds >= 90);
        }

        [Fact]
        public void TimeSpanNanosecondsAndStringHelpers()
        {
            // One tick is 100 ns, so 250 ns is 2.5 ticks, and the fraction is dropped to give 2.
            Assert.Equal(2, TimeSpanHelper.FromNanoseconds(250).Ticks);
            // 99 ns is less than one tick, so it truncates to zero.
            Assert.Equal(TimeSpan.Zero, TimeSpanHelper.FromNanoseconds(99));
            // 1.5 s times 10^9 gives 1,500,000,000 ns.
            Assert.Equal(1500000000L, TimeSpan.FromSeconds(1.5).TotalNanoseconds());

            // The non-ASCII character must survive the round trip, so ToStream must write bytes in
            // an encoding that StreamReader's default decoding recovers.
            using (var reader = new StreamReader("h\u00e9llo".ToStream()))
                Assert.Equal("h\u00e9llo", reader.ReadToEnd());
            // The Format extension takes the receiver as the format string, like string.Format.
            Assert.Equal("3 of 4", "{0} of {1}".Format(3, 4));
        }
    }
}
