/*
 * Each test builds a LicenseManager over a Licensing created with null and a new EventAggregator.
 * It subscribes to the Prism events or to UserSigningOut, runs one flow, and checks the events
 * raised and the manager's state. The manager is disposed at the end of each using block, so no
 * manager outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Events;
using BRASATEC.Desktop.Licensing.LicenseManager;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The licence manager as the simulator creates it, over 003's Licensing and the sign-in
    /// stand-in, which can reach neither the account site nor the licence API.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Each caller passes its own aggregator, so events raised in one test never reach another
        /// test's subscribers.
        /// </summary>
        private static LicenseManager CreateLicenseManager(IEventAggregator events)
        {
            return new LicenseManager(new Licensing(null), events);
        }

        [Fact]
        public async Task UpdateLicenses_WhenNotSignedIn_LeavesNoProductLicensed()
        {
            var events = new EventAggregator();
            bool cacheupdated = false;
            // The flag shows that LicenseCacheUpdated is still published when nobody is signed in.
            events.GetEvent<LicenseCacheUpdated>().Subscribe(() => cacheupdated = true);

            using (var manager = CreateLicenseManager(events))
            {
                await manager.UpdateLicensesAsync();

                Assert.True(cacheupdated);
                Assert.False(manager.IsUserSignedIn);
                // Every member of ProductCode is checked, so each product must be unlicensed with
                // a Simulator limit of 0.
                foreach (ProductCode product in Enum.GetValues(typeof(ProductCode)))
                {
                    Assert.False(manager.IsProductLicensed(product));
                    Assert.Equal(0, manager.GetLicenseLimit(product, LicenseComponent.Simulator));
                }
                Assert.Empty(manager.LicensingModes);
                // Without a licence, the size reported for "SIMS" is "Demonstration".
                Assert.Equal("Demonstration", manager.GetLicenseSize("SIMS"));
            }
        }

        [Fact]
        public async Task SignIn_WhenAccountSiteUnreachable_RaisesLicensingErrorAndStaysSignedOut()
        {
            var events = new EventAggregator();
            var errors = new List<string>();
            bool signedin = false;
            events.GetEvent<LicensingErrorEvent>().Subscribe(message => errors.Add(message));
            events.GetEvent<UserSignedInEvent>().Subscribe(() => signedin = true);

            using (var manager = CreateLicenseManager(events))
            {
                // Licences are updated after the failed sign-in to show that nothing became
                // licensed.
                await manager.SignInAsync(null);
                await manager.UpdateLicensesAsync();

                // Comparing with a one-item array means exactly one error was published across
                // both calls.
                Assert.Equal(new[] { Licensing.CannotReachAccountMessage }, errors);
                Assert.False(signedin);
                Assert.False(manager.IsUserSignedIn);
                Assert.False(manager.IsProductLicensed(ProductCode.Simulator));
            }
        }

        [Fact]
        public async Task SignOut_WhenNotSignedIn_AsksFirstAndStaysSignedOut()
        {
            var events = new EventAggregator();
            bool asked = false;
            bool signedout = false;
            events.GetEvent<UserSignedOutEvent>().Subscribe(() => signedout = true);

            using (var manager = CreateLicenseManager(events))
            {
                // The handler does not cancel, so sign-out goes on and UserSignedOutEvent is
                // published even though no one was signed in.
                manager.UserSigningOut += (sender, args) => asked = true;

                await manager.SignOutAsync();

                Assert.True(asked);
                Assert.True(signedout);
                Assert.False(manager.IsUserSignedIn);
            }
        }

        [Fact]
        public async Task SignOut_WhenCancelled_DoesNotSignOut()
        {
            var events = new EventAggregator();
            bool signedout = false;
            events.GetEvent<UserSignedOutEvent>().Subscribe(() => signedout = true);

            using (var manager = CreateLicenseManager(events))
            {
                // Setting Cancel in the UserSigningOut handler stops the sign-out, so
                // UserSignedOutEvent is never published.
                manager.UserSigningOut += (sender, args) => args.Cancel = true;

                await manager.SignOutAsync();

                Assert.False(signedout);
            }
        }
    }
}
