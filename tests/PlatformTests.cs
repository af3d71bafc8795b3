/*
 * Checks start-up and the cached code lists. The first test shows that the app-code API of both
 * data layers fails until Connection_Start runs with the config file beside the test binaries.
 * After that it reads the seat settings and one stored code back through each layer. The second
 * test shows that the gender list holds only web-enabled codes, in the order they were stored, and
 * does not change when a code is added later.
 */
using System;
using System.Linq;
using App.BAL;
using TIMSS;
using Xunit;

namespace Tests
{
    public class PlatformTests
    {
        [Fact]
        public void StartUpUsesTheSeatFromSettingsAndBothLayersReachTheApi()
        {
            Host.Begin();
            Data.AppCode("CUS", "ADDRESS_TYPE", "HOME", "Home");
            PersonifyInitializer.Initialized = false;   // as before the start-up
            // Both layers must fail here, so the successes below show that Connection_Start is
            // what enables them.
            Assert.ThrowsAny<Exception>(() => Shopping.Data.AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE"));
            Assert.ThrowsAny<Exception>(() => EVROLIN.Data.AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE"));
            BusinessLayer.Connection_Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Personify.Config"));
            Assert.True(PersonifyInitializer.Initialized);
            var seat = PersonifyInitializer.Seat.GetSeatInformation();
            Assert.Equal("TESTASSOC", seat.AssociationName);
            Assert.Equal("webuser", seat.Login);
            Assert.Equal("webpass", PersonifyInitializer.Seat.GetPassword());
            Assert.Equal("HOME", Shopping.Data.AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE").Single().Code);
            Assert.Equal("Home", EVROLIN.Data.AppProvider.APIGetAppCodes("CUS", "ADDRESS_TYPE").Single().Description);
        }

        [Fact]
        public void CodeListsComeFromTheStoredCodesAndAreCached()
        {
            Host.Begin();
            Data.AppCode("CUS", "GENDER", "M", "Male");
            Data.AppCode("CUS", "GENDER", "F", "Female");
            Data.AppCode("CUS", "GENDER", "X", "Hidden", web: false);
            Data.AppCode("CUS", "NAME_PREFIX", "DR", "Dr.");
            var genders = BusinessLayer.GetGenders();
            Assert.Equal(new[] { "M", "F" }, genders.Keys.ToArray());
            Assert.Equal("Male", genders["M"]);
            // This code is stored after the first read, so a count that stays at two shows the
            // list came from a cache.
            Data.AppCode("CUS", "GENDER", "U", "Unknown");
            Assert.Equal(2, BusinessLayer.GetGenders().Count);
            Assert.Equal("Dr.", BusinessLayer.GetNamePrefixs()["DR"]);
            Assert.Empty(new BusinessLayer().GetShipViaCodes());
        }
    }
}
