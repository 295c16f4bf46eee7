using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow
    {
        #region "Controls"
        private TabControl wizardTabs;
        private TabPage sourcePage;
        private TabPage targetPage;
        private TabPage mailboxPage;
        private Label descriptionLabel;
        private Label mailSourceLabel;
        private Label foundLabel;
        private TextBox folderPathBox;
        private Button sourceBrowseButton;
        private ComboBox formatComboBox;
        private CheckBox enableFormatCheck;
        private TreeView folderTree;
        private GroupBox scanGroupBox;
        private Button cancelButton;
        private LinkLabel helpLink;
        private Label targetLabel;
        private ComboBox targetComboBox;
        private Label folderLabel;
        private TextBox destinationTextBox;
        private Button browseButton;
        private Label sourceLabel;
        private ComboBox sourceComboBox;
        private Label mailboxLabel;
        private Label passwordLabel;
        private Label serverLabel;
        private TextBox serverTextBox;
        private NumericUpDown portBox;
        private Label nameLabel;
        private TextBox nameTextBox;
        private ComboBox imapProviderComboBox;
        private CheckBox useChilkatCheckBox;
        private CheckBox loggingCheckBox;
        private CheckBox splitPstCheckBox;
        private ComboBox pstSizeComboBox;
        private DataGridView itemsGrid;
        private ContextMenuStrip gridContextMenu;
        private Button convertButton;
        private ProgressBar progressBar;
        private Label statusLabel;
        private Button nextButton;
        private OpenFileDialog openFileDialog;
        private FolderBrowserDialog folderBrowserDialog;
        private BackgroundWorker fillTreeWorker;
        #endregion

        #region "Fields"
        private string applicationTitle = "PST Converter Wizard";
        private int operationMode;
        private bool abortRequested;
        private bool showSummary = true;
        private bool confirmed;
        private bool loggingEnabled;
        private int imapProvider;
        private int formatIndex;
        private int pstSizeIndex;
        private bool fileDialogShown;
        private bool useSubfolders;
        private string serverHost;
        private int serverPort;
        private string loginUser;
        private string loginPassword;
        private string tempFolderPath;
        private string exportRootPath;
        private string folderDisplayName;
        private string currentPath = string.Empty;
        private string strSourceDirectory = string.Empty;
        private string statusText;
        private string currentMboxPath;
        private string currentFileName;
        private string currentFolderName;
        private string lastTargetFolder;
        private string impersonatedUser = string.Empty;
        private string exchangeMailboxAddress;
        private bool useOAuthLogin;
        private bool useImpersonationLogin;
        private bool useAutodiscoverLookup;
        private bool preserveFolderStructure;
        private bool skipDuplicateItems;
        private bool includeSubfolders;
        private string ReportName { get { return ResourceStrings.GetString(3218); } }
        private List<string> srcMboxFiles = new List<string>();
        private List<string> cellValues = new List<string>();
        private List<string> mailboxKeys = new List<string>();
        private List<TreeNode> nodeCache = new List<TreeNode>();
        private List<FolderInfoClass> folderInfos = new List<FolderInfoClass>();
        private TreeNode rootNode;
        private Thread scanThread;
        private FolderInfo targetFolderInfo;
        private MboxrdStorageWriter mboxWriter;
        private PersonalStorage personalStorage;
        private Aspose.Email.Clients.Imap.ImapClient asposeImapClient;
        private Chilkat.Imap chilkatImap;
        private MailBee.ImapMail.Imap mailBeeImap;
        private SautinSoft.UseOffice officeConverter;
        private SautinSoft.PdfMetamorphosis htmlToPdfConverter;
        private Domino.NotesSession notesSession;
        private Domino.NotesDatabase notesDatabase;
        private string azureClientId = "00000000-0000-0000-0000-000000000000";
        private ExchangeMailboxInfo connectedMailbox;
        private ExchangeMailboxInfo[] availableMailboxes;
        private bool mailboxesLoaded;
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            strInstallationPath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar;
            tempFolderPath = Path.Combine(Path.GetTempPath(), "PSTConverterWizard") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(tempFolderPath);
            exportRootPath = tempFolderPath;
        }

        private void InitializeComponent()
        {
            this.wizardTabs = new TabControl();
            this.sourcePage = new TabPage();
            this.targetPage = new TabPage();
            this.mailboxPage = new TabPage();
            this.descriptionLabel = new Label();
            this.mailSourceLabel = new Label();
            this.foundLabel = new Label();
            this.folderPathBox = new TextBox();
            this.sourceBrowseButton = new Button();
            this.formatComboBox = new ComboBox();
            this.enableFormatCheck = new CheckBox();
            this.folderTree = new TreeView();
            this.scanGroupBox = new GroupBox();
            this.cancelButton = new Button();
            this.helpLink = new LinkLabel();
            this.targetLabel = new Label();
            this.targetComboBox = new ComboBox();
            this.folderLabel = new Label();
            this.destinationTextBox = new TextBox();
            this.browseButton = new Button();
            this.sourceLabel = new Label();
            this.sourceComboBox = new ComboBox();
            this.mailboxLabel = new Label();
            this.mailboxTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.serverLabel = new Label();
            this.serverTextBox = new TextBox();
            this.portBox = new NumericUpDown();
            this.nameLabel = new Label();
            this.nameTextBox = new TextBox();
            this.imapProviderComboBox = new ComboBox();
            this.useChilkatCheckBox = new CheckBox();
            this.loggingCheckBox = new CheckBox();
            this.impersonateCheckBox = new CheckBox();
            this.createFolderCheckBox = new CheckBox();
            this.splitPstCheckBox = new CheckBox();
            this.pstSizeComboBox = new ComboBox();
            this.itemsGrid = new DataGridView();
            this.gridContextMenu = new ContextMenuStrip();
            this.convertButton = new Button();
            this.progressBar = new ProgressBar();
            this.statusLabel = new Label();
            this.nextButton = new Button();
            this.openFileDialog = new OpenFileDialog();
            this.folderBrowserDialog = new FolderBrowserDialog();
            this.fillTreeWorker = new BackgroundWorker();
            this.SuspendLayout();
            //
            // sourcePage
            //
            this.sourcePage.Text = "Select Source";
            this.descriptionLabel.SetBounds(12, 10, 480, 20);
            this.descriptionLabel.Text = "Choose the Outlook Express (.dbx) and mbox files to convert.";
            this.mailSourceLabel.SetBounds(12, 40, 90, 20);
            this.mailSourceLabel.Text = "Source files:";
            this.folderPathBox.SetBounds(105, 38, 400, 22);
            this.sourceBrowseButton.SetBounds(512, 37, 90, 24);
            this.sourceBrowseButton.Text = "Browse...";
            this.sourceBrowseButton.Click += new System.EventHandler(this.BrowseFolder);
            this.sourceBrowseButton.Click += new System.EventHandler(this.StartFillTree);
            this.folderPathBox.KeyDown += new KeyEventHandler(this.OnFolderPathKeyDown);
            this.formatComboBox.SetBounds(105, 70, 250, 22);
            this.formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.formatComboBox.Items.AddRange(new object[] { "Outlook Express (DBX)", "Thunderbird", "Apple Mail", "Eudora", "Entourage", "Opera Mail", "Pocomail", "Sylpheed", "Netscape" });
            this.formatComboBox.Enabled = false;
            this.formatComboBox.SelectedIndexChanged += new System.EventHandler(this.OnFormatIndexChanged);
            this.formatComboBox.SelectedIndexChanged += new System.EventHandler(this.ApplySourceLabels);
            this.formatComboBox.SelectionChangeCommitted += new System.EventHandler(this.OnFormatIndexCommitted);
            this.enableFormatCheck.SetBounds(12, 70, 90, 22);
            this.enableFormatCheck.Text = "Format:";
            this.enableFormatCheck.CheckedChanged += new System.EventHandler(this.OnEnableFormatChanged);
            this.foundLabel.SetBounds(12, 100, 200, 20);
            this.foundLabel.Text = "Files found:";
            this.folderTree.SetBounds(12, 122, 590, 220);
            this.folderTree.AfterSelect += new TreeViewEventHandler(this.OnFolderSelected);
            this.scanGroupBox.SetBounds(12, 345, 590, 40);
            this.scanGroupBox.Text = "Scanning";
            this.scanGroupBox.Visible = false;
            this.cancelButton.SetBounds(490, 12, 90, 24);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Visible = false;
            this.cancelButton.Click += new System.EventHandler(this.ConfirmStopScan);
            this.scanGroupBox.Controls.Add(this.cancelButton);
            this.helpLink.SetBounds(520, 10, 80, 20);
            this.helpLink.Text = "Help";
            this.helpLink.Click += new System.EventHandler(this.OpenHelpLink);
            this.sourcePage.Controls.AddRange(new Control[] { this.descriptionLabel, this.mailSourceLabel, this.folderPathBox, this.sourceBrowseButton,
                this.enableFormatCheck, this.formatComboBox, this.foundLabel, this.folderTree, this.scanGroupBox, this.helpLink });
            this.sourcePage.Enter += new System.EventHandler(this.OnStepTwoLoad);
            //
            // targetPage
            //
            this.targetPage.Text = ResourceStrings.GetString(2605);
            this.targetLabel.SetBounds(12, 12, 90, 20);
            this.targetLabel.Text = "Convert to:";
            this.targetComboBox.SetBounds(105, 10, 300, 22);
            this.targetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.targetComboBox.MaxDropDownItems = 16;
            foreach (string targetName in targetNames)
            {
                if (targetName != null)
                    this.targetComboBox.Items.Add(targetName);
            }
            this.targetComboBox.SelectedIndex = 0;
            this.targetComboBox.SelectedIndexChanged += new System.EventHandler(this.OnTargetSelected);
            this.folderLabel.SetBounds(12, 44, 90, 20);
            this.folderLabel.Text = "Destination:";
            this.destinationTextBox.SetBounds(105, 42, 400, 22);
            this.browseButton.SetBounds(512, 41, 90, 24);
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.BrowseDestination);
            this.sourceLabel.SetBounds(12, 76, 90, 20);
            this.sourceLabel.Text = "Encoding:";
            this.sourceComboBox.SetBounds(105, 74, 200, 22);
            this.sourceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mailboxLabel.SetBounds(12, 108, 90, 20);
            this.mailboxLabel.Text = "Mailbox:";
            this.mailboxTextBox.SetBounds(105, 106, 300, 22);
            this.passwordLabel.SetBounds(12, 140, 90, 20);
            this.passwordLabel.Text = "Password:";
            this.passwordTextBox.SetBounds(105, 138, 300, 22);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.serverLabel.SetBounds(12, 76, 90, 20);
            this.serverLabel.Text = "IMAP server:";
            this.serverTextBox.SetBounds(105, 74, 300, 22);
            this.portBox.SetBounds(412, 74, 80, 22);
            this.portBox.Maximum = 65535;
            this.portBox.Value = 993;
            this.nameLabel.SetBounds(12, 108, 90, 20);
            this.nameLabel.Text = "User name:";
            this.nameTextBox.SetBounds(105, 106, 300, 22);
            this.imapProviderComboBox.SetBounds(105, 170, 150, 22);
            this.imapProviderComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.imapProviderComboBox.Items.AddRange(new object[] { "Aspose IMAP", "MailBee IMAP" });
            this.imapProviderComboBox.SelectedIndex = 0;
            this.useChilkatCheckBox.SetBounds(265, 170, 140, 22);
            this.useChilkatCheckBox.Text = "Use Chilkat IMAP";
            this.loggingCheckBox.SetBounds(412, 170, 140, 22);
            this.loggingCheckBox.Text = "Log IMAP session";
            this.impersonateCheckBox.SetBounds(105, 170, 200, 22);
            this.impersonateCheckBox.Text = "Use impersonation";
            this.impersonateCheckBox.CheckedChanged += new System.EventHandler(this.OnImpersonateCheckChanged);
            this.createFolderCheckBox.SetBounds(310, 170, 250, 22);
            this.createFolderCheckBox.Text = "Copy into the mailbox root";
            this.splitPstCheckBox.SetBounds(12, 76, 200, 22);
            this.splitPstCheckBox.Text = "Split PST files larger than";
            this.splitPstCheckBox.CheckedChanged += new System.EventHandler(this.OnSplitPstCheckChanged);
            this.pstSizeComboBox.SetBounds(215, 74, 120, 22);
            this.pstSizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.pstSizeComboBox.Items.AddRange(new object[] { "1 MB", "1 GB", "2 GB", "5 GB", "10 GB" });
            this.pstSizeComboBox.SelectedIndex = 0;
            this.pstSizeComboBox.Enabled = false;
            this.pstSizeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPstSizeChanged);
            this.targetPage.Controls.AddRange(new Control[] { this.targetLabel, this.targetComboBox, this.folderLabel, this.destinationTextBox, this.browseButton,
                this.sourceLabel, this.sourceComboBox, this.mailboxLabel, this.mailboxTextBox, this.passwordLabel, this.passwordTextBox, this.serverLabel,
                this.serverTextBox, this.portBox, this.nameLabel, this.nameTextBox, this.imapProviderComboBox, this.useChilkatCheckBox,
                this.loggingCheckBox, this.impersonateCheckBox, this.createFolderCheckBox, this.splitPstCheckBox, this.pstSizeComboBox });
            this.targetPage.Enter += new System.EventHandler(this.OnStepThreeLoad);
            //
            // mailboxPage
            //
            this.mailboxPage.Text = "Mailboxes";
            this.itemsGrid.SetBounds(12, 12, 590, 330);
            this.itemsGrid.AllowUserToAddRows = false;
            this.itemsGrid.ColumnCount = 3;
            this.itemsGrid.Columns[0].HeaderText = "Source file";
            this.itemsGrid.Columns[1].HeaderText = "Target mailbox";
            this.itemsGrid.Columns[2].HeaderText = "Choose";
            this.itemsGrid.CellClick += new DataGridViewCellEventHandler(this.OnGridCellClick);
            this.convertButton.SetBounds(512, 350, 90, 26);
            this.convertButton.Text = ResourceStrings.GetString(2634);
            this.convertButton.Click += new System.EventHandler(this.ValidateAndAdvance);
            this.mailboxPage.Controls.AddRange(new Control[] { this.itemsGrid, this.convertButton });
            this.mailboxPage.Enter += new System.EventHandler(this.OnStepFourLoad);
            //
            // wizardTabs
            //
            this.wizardTabs.SetBounds(0, 0, 624, 420);
            this.wizardTabs.TabPages.AddRange(new TabPage[] { this.sourcePage, this.targetPage, this.mailboxPage });
            this.wizardTabs.SelectedIndexChanged += new System.EventHandler(this.OnTabSelected);
            this.wizardTabs.Click += new System.EventHandler(this.OnHeaderClick);
            this.progressBar.SetBounds(12, 428, 480, 20);
            this.progressBar.Visible = false;
            this.statusLabel.SetBounds(12, 452, 480, 20);
            this.nextButton.SetBounds(512, 430, 96, 28);
            this.nextButton.Text = ResourceStrings.GetString(2651);
            this.nextButton.Click += new System.EventHandler(this.OnNextClick);
            this.openFileDialog.Multiselect = true;
            this.openFileDialog.Filter = "Mail files (*.dbx;*.mbox;*.mbx)|*.dbx;*.mbox;*.mbx|All files (*.*)|*.*";
            this.fillTreeWorker.DoWork += new DoWorkEventHandler(this.FillTreeInBackground);
            this.fillTreeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.OnFillTreeCompleted);
            //
            // MainWindow
            //
            this.ClientSize = new Size(624, 480);
            this.Controls.AddRange(new Control[] { this.wizardTabs, this.progressBar, this.statusLabel, this.nextButton });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Text = this.applicationTitle;
            this.Load += new System.EventHandler(this.ResetWizardPage);
            this.Load += new System.EventHandler(this.OnTargetSelected);
            this.Shown += new System.EventHandler(this.OnPageShown);
            this.ResumeLayout(false);
        }
    }
}
