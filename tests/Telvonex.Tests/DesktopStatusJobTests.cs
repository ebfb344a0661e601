// The desktop status from the start: the stand-in desktop agent comes and goes, the server pushes the status, Contact
// hands it on and Files lists or drops the desktop's disks (no refresh asked).
using System.Linq;
using System.Reflection;
using Brinora.Telvonex.Component.Files;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Stubs.Server;
using Xunit;
using static Brinora.Telvonex.Tests.AppFixture;

namespace Brinora.Telvonex.Tests
{
	public class DesktopStatusJobTests
	{
		[Fact] public void DesktopDisksComeAndGoWithTheAgent() { OrganizerJobTests.Job(typeof(DesktopStatusScenarios), nameof(DesktopStatusScenarios.DesktopDisksComeAndGoWithTheAgent)); }
	}

	public class DesktopStatusScenarios
	{
		public void DesktopDisksComeAndGoWithTheAgent()
		{
			new OrganizerScenarios(); // bob online, his agent started
			FieldInfo agent = typeof(OrganizerScenarios).GetField("gAgent", BindingFlags.NonPublic | BindingFlags.Static);
			DiskList disks = (DiskList)Get(MoApp.INST.ComponentManager.GetComponent("FILES"), "fAllDisks");
			DiskList remote = (DiskList)Get(MoApp.INST.ComponentManager.GetComponent("FILES"), "fRemoteDisks");
			System.Func<bool> listed = () => { lock (disks.SyncRoot) return Enumerable.Range(0, disks.Count).Any(i => disks[i] is DesktopDisk); };
			System.Func<bool> moSpace = () => { lock (disks.SyncRoot) return Enumerable.Range(0, remote.Count).Any(i => remote[i].IsMospace); };
			Assert.True(Wait(listed));
			Assert.True(moSpace());
			((DesktopAgent)agent.GetValue(null)).Stop();
			try
			{
				Assert.True(Wait(() => !listed()), "desktop disks kept after the agent stopped");
				Assert.True(moSpace(), "MoSpace disks dropped with the desktop's");
			}
			finally
			{
				DesktopAgent again = new DesktopAgent(AppFixture.Instance.Server.TcpPort, "bob" + Postfix, "secret", (string)typeof(OrganizerScenarios).GetField("gDesk", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
				again.Start();
				agent.SetValue(null, again);
			}
			Assert.True(Wait(listed), "desktop disks not listed after the agent started");
		}
	}
}
