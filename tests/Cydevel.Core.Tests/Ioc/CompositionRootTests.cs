/*
 * Checks the dependency-injection setup after a sign-in. Every current registration of the
 * application, tenant and account containers is asked for an instance, and each one that throws is
 * collected into a single failure message. Each resolver must resolve its own SimpleInjector
 * Container, whose registrations are then built one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Helpers.DependencyInjection;
using SimpleInjector;
using Xunit;

namespace Cydevel.Core.Tests.Ioc
{
    public class CompositionRootTests
    {
        [Fact]
        public async Task EveryRegistrationOfTheThreeContainersBuildsAfterSignIn()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var failures = new[] { program.Application, program.TenantResolver, program.AccountResolver }.SelectMany(Unbuildable).ToList();

                // The joined failures become the assertion message, so one run lists every
                // registration that cannot be built instead of stopping at the first.
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
            }
        }

        /// <summary>
        /// Yields one line per registration whose GetInstance throws, giving the service type name
        /// and the message. When ROOTS_TRACE is set, the full exception text is appended.
        /// Registrations that build yield nothing.
        /// </summary>
        private static IEnumerable<string> Unbuildable(IResolver resolver)
        {
            var container = resolver.Resolve<Container>();
            foreach (var registration in container.GetCurrentRegistrations())
            {
                string failure = null;
                try
                {
                    registration.GetInstance();
                }
                catch (Exception e)
                {
                    failure = registration.ServiceType.Name + ": " + e.Message + (Environment.GetEnvironmentVariable("ROOTS_TRACE") != null ? e.ToString() : "");
                }

                if (failure != null)
                {
                    yield return failure;
                }
            }
        }
    }
}
