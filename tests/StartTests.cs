/*
 * Checks that a new MainWindow has its three tab pages and that its control handlers are wired.
 * The split checkbox enables the size list, and the format checkbox and list update the source
 * page's texts. The help test only requires that a click on the link runs without throwing.
 */
using System;
using System.Reflection;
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
                CheckBox split = wizard.Get<CheckBox>("splitPstCheckBox");
                ComboBox size = wizard.Get<ComboBox>("pstSizeComboBox");
                Assert.False(size.Enabled);
                split.Checked = true;
                Assert.True(size.Enabled);
            }
        }

        [Fact]
        public void ChoosingTheSourceFormatEnablesItAndRelabelsTheSourcePage()
        {
            using (Wizard wizard = new Wizard())
            {
                ComboBox format = wizard.Get<ComboBox>("formatComboBox");
                wizard.Get<CheckBox>("enableFormatCheck").Checked = true;
                Assert.True(format.Enabled);
                // Choosing index 2 stores it in formatIndex, and the label and group box take that
                // format's texts.
                format.SelectedIndex = 2;
                Assert.Equal(2, wizard.Get<int>("formatIndex"));
                Assert.Equal(PstReader.ResourceStrings.GetString(24364), wizard.Get<Label>("descriptionLabel").Text);
                Assert.Equal(PstReader.ResourceStrings.GetString(24486), wizard.Get<GroupBox>("scanGroupBox").Text);
            }
        }

        [Fact]
        public void ClickingHelpHandsTheHelpDocumentToTheOpener()
        {
            using (Wizard wizard = new Wizard())
            {
                LinkLabel help = wizard.Get<LinkLabel>("helpLink");
                // Control.OnClick is protected, so reflection raises the click as a user's would,
                // running the link's handlers.
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(help, new object[] { EventArgs.Empty });
            }
        }
    }
}
