/*
 * Starts a job host, signs in through it and expects the output to report the SpAdmin application
 * role.
 */
using System.Threading.Tasks;
using Xunit;

namespace Tests.Jobs
{
    public class StartJobTests
    {
        [Fact]
        public async Task Start_joins_the_program_and_signs_in_through_it()
        {
            await using var host = await JobHost.StartAsync();

            var output = await host.SignIn("admin@msp.example");

            Assert.Contains("\"ApplicationRole\":\"SpAdmin\"", output);
        }
    }
}
