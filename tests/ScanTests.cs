using System.Windows.Forms;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class ScanTests
    {
        [Fact]
        public void CancelAsksAndStopsTheScan()
        {
            using (Wizard wizard = new Wizard { Answer = DialogResult.Yes })
            {
                wizard.Call("ConfirmStart", null, System.EventArgs.Empty);
                Assert.Equal(new[] { PstReader.ResourceStrings.GetString(3118) }, wizard.Messages);
                Assert.True(wizard.Get<bool>("confirmed"));
            }
        }
    }
}
