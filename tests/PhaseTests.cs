using System.IO;
using HP.CommonTypes.CSI;
using Xunit;

namespace IXVEVO.PDUObjects.CSI.Tests
{
    public class PhaseTests : EngineTestBase
    {
        [Fact]
        public void InstallRunsTheSelectedPdusOfTheGivenCriticality()
        {
            string source = MakeFile("a.txt");
            string target = Path.Combine(m_dir, "out", "a.txt");
            AddPdu().InstallActions.Add(new PDUEngineActionItem { ActionType = PDUEngineActionType.CopyFiles, CopyFilesSourceFile = source, CopyFilesToFile = target });

            Assert.Equal(ReturnStatusType.FinishedSuccess, m_engine.Install(null, true));
            Assert.True(File.Exists(target));
        }
    }
}
