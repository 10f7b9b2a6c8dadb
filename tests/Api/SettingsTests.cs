using System;
using Client.Settings;
using Xunit;

namespace SoldeLor.Tests.Api
{
    public class SettingsTests
    {
        /// <summary>
        /// Settings from the controller are kept, so a later start (a new Settings) reads them,
        /// and the location keeps its ID.
        /// </summary>
        [Fact]
        public void AppliedSettingsAreFoundByALaterStart()
        {
            var first = new Settings();
            var location = first.LocationId;
            var interval = new Random().Next(1000, 900000);

            first.ApplyClientSettings(new[] { new Setting("PollInterval", interval.ToString()) });

            var later = new Settings();
            Assert.Equal(interval, later.PollInterval);
            Assert.Equal(location, later.LocationId);
        }
    }
}
