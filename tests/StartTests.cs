using System.Windows.Forms;
using Xunit;

namespace PSTConverterWizard.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowOpensWithItsPagesAndWiredHandlers()
        {
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal(3, wizard.Get<TabControl>("wizardTabs").TabPages.Count);
                CheckBox split = wizard.Get<CheckBox>("enableEncodingCheck");
                ComboBox size = wizard.Get<ComboBox>("encodingComboBox");
                Assert.False(size.Enabled);
                split.Checked = true;
                Assert.True(size.Enabled);
            }
        }
    }
}
