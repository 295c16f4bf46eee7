/*
 * Converts the messages of one mail store folder into the output chosen by iSavingType. It opens
 * the store with PstFileReader, or runs an external extractor when that throws and walks the files
 * it leaves. Each message is then staged as a file, loaded with Aspose.Email and passed to the
 * branch for its saving type. Branches write files in many formats, or add to a PST folder, a
 * Notes database, an Exchange folder or one of three IMAP clients. Helpers build collision-free
 * names, save attachments and build the HTML header page that several branches share. Form fields
 * such as abortRequested, showSummary, mboxWriter and the login settings carry state across
 * messages and reconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iTextSharp.text.pdf;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Exports one source folder, found at strTreePath, to the target chosen by iSavingType.
        /// folderPath is the output folder or, for IMAP, the mailbox name, and strCurrentFolder
        /// names the target folder for PST splits and Notes. The four client and folder parameters
        /// are used only by the branches that need them, so the others may be null. Messages go
        /// through one at a time in block order. Each is counted in exportedCount only when its
        /// branch completes, and the totals are logged at the end.
        /// </summary>
        public void ReadFolderStructure(
            int iSavingType,
            FolderInfo folderInfo_Write,
            string folderPath,
            string strTreePath,
            string strCurrentFolder,
            Aspose.Email.Clients.Exchange.ExchangeFolderInfo parentOffice365Folder,
            Aspose.Email.Clients.Imap.ImapClient clientImapTarget,
            Chilkat.Imap clientImapTargetChilkat,
            MailBee.ImapMail.Imap clientImapTargetMailBee)
        {
            // This outer handler swallows anything the inner handlers let through, so the method
            // just returns and the caller gets no error either way.
            try
            {
                // The resource strings are fetched once here and reused by the branches below.
                // Paths are built by plain concatenation of these values, so the order of the
                // pieces matters more than any single value.
                string separator = ResourceStrings.GetString(4902);
                string indexSeparator = ResourceStrings.GetString(4922);
                string emlExtension = ResourceStrings.GetString(30729);
                string msgExtension = ResourceStrings.GetString(30845);
                string htmlExtension = ResourceStrings.GetString(30872);
                string tempPrefix = ResourceStrings.GetString(30863);
                string tempFilePrefix = ResourceStrings.GetString(30738);
                string pdfExtension = ResourceStrings.GetString(31344);
                string tempBaseName = ResourceStrings.GetString(31353);

                // The form field is pointed at the write target before any message is read. Later
                // CheckPstSize calls may replace the local folderInfo_Write through its ref
                // parameter, but they leave this field as it was set here.
                targetFolderInfo = folderInfo_Write;
                Aspose.Email.Clients.Exchange.ExchangeFolderInfo exchangeFolder = parentOffice365Folder;

                // The folder display name is the last segment of strTreePath, kept to 40
                // characters. For a 50-character segment, Remove drops the first 10, keeps the
                // last 40 and adds the resource prefix. When the path has no backslash,
                // folderDisplayName keeps its previous value.
                int treeNameStart = strTreePath.LastIndexOf('\\');
                if (treeNameStart != -1)
                {
                    string displayName = strTreePath.Substring(treeNameStart + 1);
                    if (displayName.Length > 40)
                    {
                        displayName = displayName.Remove(0, displayName.Length - 40);
                        displayName = ResourceStrings.GetString(5445) + displayName;
                    }
                    folderDisplayName = displayName;
                }

                // messageCount is the number of blocks to walk. processed counts the loop passes
                // that got past the abort and limit checks, starting at 1. That 1-based number
                // feeds the progress bar, temporary and output file names, and the showSummary
                // limit of 25.
                int messageCount = 0;
                int processed = 0;
                // When set, the messages come from files that the external extractor left, listed
                // in extractedFiles, and not from PstFileReader blocks.
                bool extractedWithTool = false;
                List<string> extractedFiles = new List<string>();
                PstFileReader pstReader = new PstFileReader();
                try
                {
                    // OpenFile returns the number of message blocks. If it throws for any reason,
                    // the catch below switches to the external extractor route.
                    messageCount = pstReader.OpenFile(strTreePath);
                }
                catch
                {
                    // The fallback runs the extractor at the install path as a hidden process. The
                    // wait indicator is shown around the blocking wait, and the resulting files
                    // then stand in for the blocks.
                    extractedWithTool = true;
                    ShowWaitIndicator(true);
                    string arguments = ResourceStrings.GetString(30745);
                    string extractFolder = tempFolderPath + ResourceStrings.GetString(30758);
                    // The extract folder sits under tempFolderPath and is reused between calls.
                    // Files left there from an earlier run are picked up by the recursive search
                    // below together with the new ones.
                    if (!Directory.Exists(extractFolder))
                    {
                        Directory.CreateDirectory(extractFolder);
                    }
                    // Both the source path and the extract folder are wrapped in double quote
                    // characters, so paths that contain spaces reach the extractor as single
                    // arguments.
                    arguments = string.Concat(new object[]
                    {
                        arguments, '"', strTreePath, '"', ResourceStrings.GetString(21599), '"', extractFolder, '"'
                    });
                    Process extractor = new Process();
                    extractor.StartInfo.FileName = strInstallationPath + ResourceStrings.GetString(30773);
                    extractor.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    extractor.StartInfo.Arguments = arguments;
                    extractor.Start();
                    // WaitForExit blocks until the extractor ends, so the file search that follows
                    // sees its finished output. The exit code is not checked; an empty result just
                    // gives a count of zero.
                    extractor.WaitForExit();
                    ShowWaitIndicator(false);
                    // The search pattern comes from a resource string and covers all subfolders.
                    // The order that GetFiles returns becomes the processing order and the
                    // processed index of each file.
                    foreach (string extractedFile in Directory.GetFiles(extractFolder, ResourceStrings.GetString(30794), SearchOption.AllDirectories))
                    {
                        extractedFiles.Add(extractedFile);
                    }
                    messageCount = extractedFiles.Count;
                }

                // An empty or unreadable folder returns before any mbox file is opened or any log
                // line is written.
                if (messageCount <= 0)
                {
                    return;
                }

                // Both mbox saving types take their file name from the last backslash segment of
                // folderPath. Type 22 passes that name to RGE.WriteOPIM and builds its mbox file
                // message by message in its own branch. Type 4 replaces the name with a resource
                // prefix, a timestamp and an extension, and opens one mboxWriter for the whole
                // folder.
                if (iSavingType == 22 || iSavingType == 4)
                {
                    string mboxName = string.Empty;
                    int folderNameStart = folderPath.LastIndexOf('\\');
                    if (folderNameStart != -1)
                    {
                        mboxName = folderPath.Substring(folderNameStart + 1);
                    }
                    if (iSavingType == 22)
                    {
                        RGE.WriteOPIM(folderPath + separator + mboxName, OPIMType.MBox);
                    }
                    else
                    {
                        string timeStamp = DateTime.Now.ToString(ResourceStrings.GetString(30801));
                        mboxName = ResourceStrings.GetString(13238) + timeStamp + ResourceStrings.GetString(30834);
                        // This writer stays open across the whole loop and is disposed after it.
                        // If it were created per message, each message would overwrite the file,
                        // since the second constructor argument is false.
                        mboxWriter = new MboxrdStorageWriter(folderPath + separator + mboxName, false);
                    }
                }

                // leftoverTempFile is the temp folder path itself, and the per-message cleanup
                // deletes a file at that path whenever one exists.
                string leftoverTempFile = tempFolderPath;
                int exportedCount = 0;
                int totalCount = messageCount;
                // With the split option on, the PST size is checked every 100 processed messages.
                // At processed 100 the check runs and the threshold moves to 200, then to 300, and
                // so on.
                int nextSizeCheck = 100;

                // Each pass handles one message. Two nested catch blocks keep a failing message
                // from ending the loop; only abortRequested and the showSummary limit stop it
                // early.
                for (int blockIndex = 0; blockIndex < messageCount; blockIndex++)
                {
                    try
                    {
                        // abortRequested is read at the top of each pass, so an Abort chosen in an
                        // IMAP prompt stops the loop before the next message starts, once the
                        // current one has finished.
                        if (abortRequested)
                        {
                            break;
                        }
                        // With showSummary set, the loop stops after 25 messages. processed is 24
                        // before the 25th pass, which runs and makes it 25; the next pass sees 25
                        // and breaks.
                        if (showSummary && processed >= 25)
                        {
                            break;
                        }
                        // processed is advanced before the file checks, so a block that yields no
                        // file still uses up an index. Output names and numbers therefore keep
                        // gaps for skipped messages.
                        processed++;
                        UpdateProgress(processed);

                        // The staged block file is a bare name with no folder, so it is written to
                        // and read from the process working directory. It is deleted at the end of
                        // each pass.
                        string messagePath = (blockIndex + 1).ToString() + emlExtension;
                        if (extractedWithTool)
                        {
                            // processed minus one equals blockIndex here, because both advance
                            // once per pass and the limit check breaks before either gets ahead.
                            // The list index therefore stays in range up to messageCount minus
                            // one.
                            messagePath = extractedFiles[processed - 1];
                        }
                        else
                        {
                            pstReader.ExportBlock(blockIndex, messagePath);
                        }

                        // A block that could not be exported, or a listed file that has gone, is
                        // skipped. No counter other than processed changes.
                        if (!File.Exists(messagePath))
                        {
                            continue;
                        }

                        try
                        {
                            // The message is kept in two forms. The MailMessage is what most
                            // branches save or send, and the MapiMessage supplies the MAPI-only
                            // data: names, delivery time, message class and typed items.
                            MailMessage mail = MailMessage.Load(messagePath);
                            MapiMessage mapiMessage = MapiMessage.FromMailMessage(mail);

                            if (iSavingType == 0)
                            {
                                try
                                {
                                    // CheckPstSize can replace folderInfo_Write through its ref
                                    // parameter, so a split that starts a new PST sends this
                                    // message and later ones into the new folder.
                                    if (splitPstCheckBox.Checked && processed >= nextSizeCheck)
                                    {
                                        CheckPstSize(ref folderInfo_Write, strTreePath, strCurrentFolder);
                                        nextSizeCheck += 100;
                                    }
                                    // A failed AddMessage is swallowed, so the message is not
                                    // counted but the loop goes on.
                                    folderInfo_Write.AddMessage(mapiMessage);
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 1)
                            {
                                // GetAvailableFilePath picks a name that can be created and does
                                // not yet exist. The message is then saved as Unicode MSG with its
                                // original dates kept.
                                string outputPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, msgExtension);
                                MsgSaveOptions saveOptions = new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);
                                saveOptions.PreserveOriginalDates = true;
                                mail.Save(outputPath, saveOptions);
                                exportedCount++;
                            }
                            else if (iSavingType == 3)
                            {
                                // With operationMode 7, this saving type writes MHTML with no
                                // attachment handling. Otherwise it builds an HTML page with an
                                // attachment folder and links.
                                if (operationMode == 7)
                                {
                                    string outputPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, ResourceStrings.GetString(30854));
                                    mail.Save(outputPath, SaveOptions.DefaultMhtml);
                                    exportedCount++;
                                }
                                else
                                {
                                    // A Unicode MSG copy is written with UTF-8 body encoding
                                    // before the HTML save and deleted afterwards. Setting
                                    // BodyEncoding can throw for some messages, so that step is
                                    // wrapped on its own and skipped on failure.
                                    string msgPath = folderPath + tempPrefix + processed.ToString() + msgExtension;
                                    try
                                    {
                                        mail.BodyEncoding = Encoding.UTF8;
                                    }
                                    catch
                                    {
                                    }
                                    mail.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                    try
                                    {
                                        // The HTML body from Aspose is saved under a unique name.
                                        // It is then read back as bytes so that BuildHtmlDocument
                                        // can wrap it in the header block and write it back over
                                        // the same file.
                                        string htmlPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, htmlExtension);
                                        mail.Save(htmlPath, SaveOptions.DefaultHtml);
                                        if (File.Exists(msgPath))
                                        {
                                            File.Delete(msgPath);
                                        }
                                        byte[] htmlBytes = File.ReadAllBytes(htmlPath);
                                        MapiMessage convertedMessage = MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat);
                                        string attachmentList = string.Empty;
                                        // Attachments are saved into a subfolder of folderPath
                                        // named by a resource string. A file that already exists
                                        // there is kept, not overwritten, so two messages with the
                                        // same attachment name share one file.
                                        foreach (MapiAttachment attachment in convertedMessage.Attachments)
                                        {
                                            try
                                            {
                                                string attachmentName = GetAttachmentName(attachment);
                                                string attachmentFolder = folderPath + ResourceStrings.GetString(30883);
                                                if (!Directory.Exists(attachmentFolder))
                                                {
                                                    Directory.CreateDirectory(attachmentFolder);
                                                }
                                                try
                                                {
                                                    string attachmentPath = attachmentFolder + separator + attachmentName;
                                                    if (!File.Exists(attachmentPath))
                                                    {
                                                        attachment.Save(attachmentPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                // An attachment whose name comes out empty is still
                                                // saved but left out of the list. Each listed name
                                                // is wrapped in resource markup with the name used
                                                // twice, then followed by the list separator string.
                                                if (attachmentName.Length > 0)
                                                {
                                                    attachmentList += ResourceStrings.GetString(30898) + attachmentName + ResourceStrings.GetString(30931) + attachmentName + ResourceStrings.GetString(30936);
                                                    attachmentList += ResourceStrings.GetString(25865);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // The wrapped page is written back as UTF-8, replacing the
                                        // plain HTML saved above. Only this final write marks the
                                        // message as exported.
                                        string document = BuildHtmlDocument(mapiMessage, mail, attachmentList, htmlBytes);
                                        File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(document));
                                        exportedCount++;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (iSavingType == 2)
                            {
                                // operationMode 3 adds a resource suffix after the name has been
                                // checked. The suffixed path itself is not tested by
                                // GetAvailableFilePath, so an existing file there is replaced by
                                // the save.
                                string outputPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, emlExtension);
                                if (operationMode == 3)
                                {
                                    outputPath += ResourceStrings.GetString(31341);
                                }
                                mail.Save(outputPath, SaveOptions.DefaultEml);
                                exportedCount++;
                            }
                            else if (iSavingType == 4)
                            {
                                // Type 4 appends to the single mboxWriter opened before the loop.
                                mboxWriter.WriteMessage(mail);
                                exportedCount++;
                            }
                            else if (iSavingType == 5)
                            {
                                // The PDF route goes MSG, then HTML with a header block, then PDF,
                                // then iTextSharp stamping. The stamping step embeds attachments
                                // and, in summary mode, adds a watermark. Temporary MSG and HTML
                                // files share the tempPrefix and processed naming used by the
                                // other HTML-based branches.
                                string msgPath = folderPath + tempPrefix + processed.ToString() + msgExtension;
                                if (File.Exists(msgPath))
                                {
                                    File.Delete(msgPath);
                                }
                                try
                                {
                                    mail.BodyEncoding = Encoding.UTF8;
                                }
                                catch
                                {
                                }
                                mail.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                try
                                {
                                    string htmlPath = folderPath + tempPrefix + processed.ToString() + htmlExtension;
                                    mail.Save(htmlPath, SaveOptions.DefaultHtml);
                                    if (File.Exists(msgPath))
                                    {
                                        File.Delete(msgPath);
                                    }
                                    byte[] htmlBytes = File.ReadAllBytes(htmlPath);
                                    MapiMessage convertedMessage = MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat);
                                    string attachmentList = string.Empty;
                                    foreach (MapiAttachment attachment in convertedMessage.Attachments)
                                    {
                                        // Here the attachment names are only listed in the header,
                                        // not saved beside the PDF, because they are embedded into
                                        // the PDF further down.
                                        string attachmentName = GetAttachmentName(attachment);
                                        if (attachmentName.Length > 0)
                                        {
                                            attachmentList += attachmentName;
                                            attachmentList += ResourceStrings.GetString(25865);
                                        }
                                    }
                                    string document = BuildHtmlDocument(mapiMessage, mail, attachmentList, htmlBytes);
                                    File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(document));

                                    // When the message has attachments, the first PDF is rendered
                                    // to a fixed temporary name in folderPath and the stamped copy
                                    // is then written to pdfPath. Without attachments,
                                    // pdfSourcePath and pdfPath are the same file, and the
                                    // stamper's output replaces it below.
                                    string pdfPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, pdfExtension);
                                    string pdfSourcePath = pdfPath;
                                    if (convertedMessage.Attachments.Count > 0)
                                    {
                                        pdfSourcePath = folderPath + separator + tempBaseName + pdfExtension;
                                    }
                                    try
                                    {
                                        // NReco renders the HTML file first. If its output file is
                                        // missing afterwards, the HTML is copied to fixed names in
                                        // tempFolderPath, rendered there and copied back. Those
                                        // temp files are removed after either outcome.
                                        NReco.PdfGenerator.HtmlToPdfConverter pdfGenerator = new NReco.PdfGenerator.HtmlToPdfConverter();
                                        try
                                        {
                                            pdfGenerator.GeneratePdfFromFile(htmlPath, null, pdfSourcePath);
                                        }
                                        catch
                                        {
                                        }
                                        if (!File.Exists(pdfSourcePath))
                                        {
                                            string tempHtmlPath = tempFolderPath + tempBaseName + htmlExtension;
                                            string tempPdfPath = tempFolderPath + tempBaseName + pdfExtension;
                                            if (File.Exists(htmlPath))
                                            {
                                                File.Copy(htmlPath, tempHtmlPath, true);
                                            }
                                            pdfGenerator.GeneratePdfFromFile(tempHtmlPath, null, tempPdfPath);
                                            if (File.Exists(tempPdfPath))
                                            {
                                                File.Copy(tempPdfPath, pdfSourcePath, true);
                                            }
                                            File.Delete(tempHtmlPath);
                                            File.Delete(tempPdfPath);
                                        }
                                    }
                                    catch
                                    {
                                        // If NReco throws outside its inner guard, the
                                        // htmlToPdfConverter field is tried with the same
                                        // copy-to-temp retry. When that field is null, no PDF is
                                        // produced and the PdfReader below throws, so the message
                                        // is not counted.
                                        if (htmlToPdfConverter != null)
                                        {
                                            try
                                            {
                                                htmlToPdfConverter.ConvertHtmlFileToPDFFile(htmlPath, pdfSourcePath);
                                            }
                                            catch
                                            {
                                            }
                                            if (!File.Exists(pdfSourcePath))
                                            {
                                                string tempHtmlPath = tempFolderPath + tempBaseName + htmlExtension;
                                                string tempPdfPath = tempFolderPath + tempBaseName + pdfExtension;
                                                if (File.Exists(htmlPath))
                                                {
                                                    File.Copy(htmlPath, tempHtmlPath, true);
                                                }
                                                htmlToPdfConverter.ConvertHtmlFileToPDFFile(tempHtmlPath, tempPdfPath);
                                                if (File.Exists(tempPdfPath))
                                                {
                                                    File.Copy(tempPdfPath, pdfSourcePath, true);
                                                }
                                                File.Delete(tempHtmlPath);
                                                File.Delete(tempPdfPath);
                                            }
                                        }
                                    }

                                    // Stamping reads pdfSourcePath and writes to a fixed name in
                                    // folderPath. Because that name does not change between
                                    // messages, each stamp overwrites the previous one's leftover.
                                    string stampedPath = folderPath + separator + ResourceStrings.GetString(31362) + pdfExtension;
                                    PdfReader pdfReader = new PdfReader(pdfSourcePath);
                                    FileStream stampedStream = new FileStream(stampedPath, FileMode.Create);
                                    PdfStamper stamper = new PdfStamper(pdfReader, stampedStream);
                                    PdfWriter pdfWriter = stamper.Writer;
                                    // Each attachment is saved next to the output under its bare
                                    // name, embedded as a PDF file attachment with that path as
                                    // its description and file name, and then deleted. An
                                    // attachment that fails is left out without stopping the rest.
                                    foreach (MapiAttachment attachment in convertedMessage.Attachments)
                                    {
                                        string attachmentName = GetAttachmentName(attachment);
                                        try
                                        {
                                            string attachmentPath = string.Concat(folderPath, "\\", attachmentName);
                                            attachment.Save(attachmentPath);
                                            PdfFileSpecification fileSpecification = PdfFileSpecification.FileEmbedded(pdfWriter, attachmentPath, attachmentPath, null);
                                            pdfWriter.AddFileAttachment(attachmentPath, fileSpecification);
                                            if (File.Exists(attachmentPath))
                                            {
                                                File.Delete(attachmentPath);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // In summary mode every page gets a centred text drawn under
                                    // the page content. The text uses a font from resources at
                                    // size 25, a fill opacity of 0.4 and a blue fill, rotated 45
                                    // degrees about the page centre.
                                    if (showSummary)
                                    {
                                        for (int page = 1; page <= pdfReader.NumberOfPages; page++)
                                        {
                                            iTextSharp.text.Rectangle pageSize = pdfReader.GetPageSizeWithRotation(page);
                                            PdfContentByte content = stamper.GetUnderContent(page);
                                            content.SetFontAndSize(BaseFont.CreateFont(ResourceStrings.GetString(31373), ResourceStrings.GetString(31402), false), 25f);
                                            PdfGState graphicsState = new PdfGState();
                                            graphicsState.FillOpacity = 0.4f;
                                            content.SetGState(graphicsState);
                                            content.SetColorFill(iTextSharp.text.BaseColor.Blue);
                                            content.BeginText();
                                            content.ShowTextAligned(iTextSharp.text.Element.ALIGN_CENTER, ResourceStrings.GetString(31415), pageSize.Width / 2f, pageSize.Height / 2f, 45f);
                                            content.EndText();
                                        }
                                    }
                                    // Close finishes writing the stamped file. Only after that can
                                    // it be copied to pdfPath; the source PDF is deleted first so
                                    // that pdfPath is free for the copy.
                                    stamper.Close();
                                    if (File.Exists(stampedPath))
                                    {
                                        if (File.Exists(pdfSourcePath))
                                        {
                                            File.Delete(pdfSourcePath);
                                        }
                                        // File.Copy without overwrite fails if pdfPath already
                                        // exists. That is not a problem for messages with
                                        // attachments, because GetAvailableFilePath leaves pdfPath
                                        // unused.
                                        File.Copy(stampedPath, pdfPath);
                                        File.Delete(stampedPath);
                                    }
                                    else if (File.Exists(stampedPath))
                                    {
                                        File.Delete(stampedPath);
                                    }
                                    // The wrapped HTML is only an intermediate file for this
                                    // format and is removed once the PDF is in place.
                                    if (File.Exists(htmlPath))
                                    {
                                        File.Delete(htmlPath);
                                    }
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 6)
                            {
                                // TIFF output follows the same MSG and HTML staging. It then sets
                                // the wrapped page as the message's HtmlBody, so the printer
                                // renders the header block together with the body.
                                string msgPath = folderPath + tempPrefix + processed.ToString() + msgExtension;
                                if (File.Exists(msgPath))
                                {
                                    File.Delete(msgPath);
                                }
                                try
                                {
                                    mail.BodyEncoding = Encoding.UTF8;
                                }
                                catch
                                {
                                }
                                mail.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                try
                                {
                                    string htmlPath = folderPath + tempPrefix + processed.ToString() + htmlExtension;
                                    mail.Save(htmlPath, SaveOptions.DefaultHtml);
                                    if (File.Exists(msgPath))
                                    {
                                        File.Delete(msgPath);
                                    }
                                    byte[] htmlBytes = File.ReadAllBytes(htmlPath);
                                    MapiMessage convertedMessage = MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat);
                                    // Attachments are saved into a resource-named subfolder of
                                    // folderPath. A name clash gets the processed index as a
                                    // prefix, and the names returned are listed in the header.
                                    string attachmentList = SaveAttachmentsToFolder(convertedMessage, folderPath, processed);
                                    string document = BuildHtmlDocument(mapiMessage, mail, attachmentList, htmlBytes);
                                    mail.HtmlBody = document;
                                    File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(document));
                                    string printPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, ResourceStrings.GetString(31523));
                                    Aspose.Email.Printing.MailPrinter printer = new Aspose.Email.Printing.MailPrinter();
                                    printer.FormattingFlags = Aspose.Email.Printing.MessageFormattingFlags.None;
                                    // MailPrinter renders the message with no extra formatting
                                    // flags straight to the chosen path as TIFF.
                                    printer.Print(mail, printPath, Aspose.Email.Printing.PrintFormat.Tiff);
                                    if (File.Exists(htmlPath))
                                    {
                                        File.Delete(htmlPath);
                                    }
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 7 || iSavingType == 8)
                            {
                                // Types 7 and 8 share the staging. The wrapped HTML is handed to
                                // officeConverter, which produces a DOC file for type 7 and an RTF
                                // file for type 8, with the extension taken from resources to
                                // match.
                                string msgPath = folderPath + tempPrefix + processed.ToString() + msgExtension;
                                if (File.Exists(msgPath))
                                {
                                    File.Delete(msgPath);
                                }
                                try
                                {
                                    mail.BodyEncoding = Encoding.UTF8;
                                }
                                catch
                                {
                                }
                                mail.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                try
                                {
                                    string htmlPath = folderPath + tempPrefix + processed.ToString() + htmlExtension;
                                    mail.Save(htmlPath, SaveOptions.DefaultHtml);
                                    if (File.Exists(msgPath))
                                    {
                                        File.Delete(msgPath);
                                    }
                                    byte[] htmlBytes = File.ReadAllBytes(htmlPath);
                                    MapiMessage convertedMessage = MapiMessage.FromMailMessage(mail, MapiConversionOptions.UnicodeFormat);
                                    string attachmentList = SaveAttachmentsToFolder(convertedMessage, folderPath, processed);
                                    string document = BuildHtmlDocument(mapiMessage, mail, attachmentList, htmlBytes);
                                    mail.HtmlBody = document;
                                    File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(document));
                                    string documentExtension = iSavingType == 7 ? ResourceStrings.GetString(31532) : ResourceStrings.GetString(31541);
                                    SautinSoft.UseOffice.eDirection direction = iSavingType == 7 ? SautinSoft.UseOffice.eDirection.HTML_to_DOC : SautinSoft.UseOffice.eDirection.HTML_to_RTF;
                                    string documentPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, documentExtension);
                                    // officeConverter is a form field; if it is missing or the
                                    // conversion throws, the catch skips the count and the
                                    // temporary HTML is left in place.
                                    officeConverter.ConvertFile(htmlPath, documentPath, direction);
                                    if (File.Exists(htmlPath))
                                    {
                                        File.Delete(htmlPath);
                                    }
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 9)
                            {
                                // Type 9 saves plain EML and then sets the file's last write time
                                // to the message Date, so directory listings sort by sent time.
                                string outputPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, mail, processed), processed, emlExtension);
                                mail.Save(outputPath, SaveOptions.DefaultEml);
                                File.SetLastWriteTime(outputPath, mail.Date);
                                exportedCount++;
                            }
                            else if (iSavingType == 10)
                            {
                                // The Notes route stages the MSG and HTML in tempFolderPath, not
                                // in the output folder. It then builds a Notes document from the
                                // HTML body and header values, with the attachments embedded in a
                                // rich text item.
                                string notesTempFolder = tempFolderPath;
                                string msgPath = notesTempFolder + tempFilePrefix + processed.ToString() + msgExtension;
                                if (File.Exists(msgPath))
                                {
                                    File.Delete(msgPath);
                                }
                                try
                                {
                                    mail.BodyEncoding = Encoding.UTF8;
                                }
                                catch
                                {
                                }
                                mail.Save(msgPath, SaveOptions.DefaultMsgUnicode);
                                try
                                {
                                    string htmlPath = notesTempFolder + tempFilePrefix + processed.ToString() + htmlExtension;
                                    mail.Save(htmlPath, SaveOptions.DefaultHtml);
                                    // Notes work only runs if the HTML save left a file. Sender
                                    // and subject are read under their own guards, so a message
                                    // without them still gets a document with empty values.
                                    if (File.Exists(htmlPath))
                                    {
                                        string sender = string.Empty;
                                        try
                                        {
                                            sender = mail.From.ToString();
                                        }
                                        catch
                                        {
                                        }
                                        string subject = string.Empty;
                                        try
                                        {
                                            subject = mail.Subject.ToString();
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            // The document gets a fixed item value and a MIME body
                                            // entity with subject, recipient and sender headers,
                                            // plus a date item. The HTML file is opened as a
                                            // stream and set as the entity content with no
                                            // transfer encoding.
                                            Domino.NotesStream notesStream = notesSession.CreateStream();
                                            Domino.NotesDocument notesDocument = notesDatabase.CreateDocument();
                                            notesDocument.ReplaceItemValue(ResourceStrings.GetString(31603), ResourceStrings.GetString(31612));
                                            Domino.NotesMIMEEntity bodyEntity = notesDocument.CreateMIMEEntity(ResourceStrings.GetString(31627));
                                            bodyEntity.CreateHeader(ResourceStrings.GetString(31636)).SetHeaderVal(subject);
                                            Domino.NotesMIMEHeader recipientHeader = bodyEntity.CreateHeader(ResourceStrings.GetString(31651));
                                            recipientHeader.SetHeaderVal(mail.To.ToString());
                                            bodyEntity.CreateHeader(ResourceStrings.GetString(31664)).SetHeaderVal(sender);
                                            notesDocument.ReplaceItemValue(ResourceStrings.GetString(31673), mail.Date);
                                            notesStream.Open(htmlPath, "");
                                            bodyEntity.SetContentFromBytes(notesStream, ResourceStrings.GetString(31694), Domino.MIME_ENCODING.ENC_NONE);
                                            // ConvertMime is switched on for the session before
                                            // the rich text item is created. Per Domino's API,
                                            // this makes the session convert MIME content to rich
                                            // text.
                                            notesSession.ConvertMime = true;
                                            Domino.NotesRichTextItem attachmentItem = notesDocument.CreateRichTextItem(ResourceStrings.GetString(31741));
                                            foreach (Attachment attachment in mail.Attachments)
                                            {
                                                try
                                                {
                                                    // Each attachment is written to the temp folder
                                                    // under its name with folder parts and one resource
                                                    // substring removed. It is embedded from there and
                                                    // then deleted. A failing attachment is skipped and
                                                    // the others still go in.
                                                    string attachmentPath = notesTempFolder + WithoutFolders(attachment.Name).Replace(ResourceStrings.GetString(30219), "");
                                                    attachment.Save(attachmentPath);
                                                    attachmentItem.EmbedObject(Domino.EMBED_TYPE.EMBED_ATTACHMENT, "", attachmentPath, ResourceStrings.GetString(31741));
                                                    File.Delete(attachmentPath);
                                                }
                                                catch
                                                {
                                                }
                                            }
                                            // The document is saved and filed into
                                            // strCurrentFolder, and only then is the stream closed
                                            // and the message counted. The temporary HTML and MSG
                                            // files are removed afterwards whether or not the
                                            // Notes steps worked.
                                            notesDocument.Save(true, true, false);
                                            notesDocument.PutInFolder(strCurrentFolder, true);
                                            notesStream.Close();
                                            exportedCount++;
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            File.Delete(htmlPath);
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            File.Delete(msgPath);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 11)
                            {
                                // Before uploading to Exchange, the message is saved as MSG to
                                // measure it. At 31457280 bytes (30 × 1024 × 1024) or more, its
                                // attachments are written to folderPath by SaveAttachments and
                                // stripped from both message forms, so only the body is sent.
                                bool tooLarge = false;
                                try
                                {
                                    string sizeProbePath = tempFolderPath + tempFilePrefix + processed.ToString() + msgExtension;
                                    mail.Save(sizeProbePath, SaveOptions.DefaultMsgUnicode);
                                    if (new FileInfo(sizeProbePath).Length >= 31457280L)
                                    {
                                        tooLarge = true;
                                    }
                                    File.Delete(sizeProbePath);
                                }
                                catch
                                {
                                }
                                try
                                {
                                    if (tooLarge)
                                    {
                                        SaveAttachments(mapiMessage, mail.Subject, folderPath);
                                        mail.Attachments.Clear();
                                        mapiMessage.Attachments.Clear();
                                    }
                                }
                                catch
                                {
                                }
                                // Up to three append attempts are made. attempt is raised before
                                // the check, so the fourth pass breaks with the message not
                                // counted.
                                bool retry = true;
                                int attempt = 0;
                                int maxAttempts = 3;
                                while (retry)
                                {
                                    retry = false;
                                    attempt++;
                                    if (attempt > maxAttempts)
                                    {
                                        break;
                                    }
                                    try
                                    {
                                        string messageClass = mapiMessage.MessageClass;
                                        // Messages whose class begins with either of two resource
                                        // strings are rebuilt from the MAPI form with
                                        // ConvertAsTnef set, so that MAPI-only data travels inside
                                        // a TNEF part. Other messages are appended as loaded.
                                        bool sendAsTnef = messageClass != null &&
                                                          (messageClass.IndexOf(ResourceStrings.GetString(31762), 0) == 0 ||
                                                           messageClass.IndexOf(ResourceStrings.GetString(31787), 0) == 0);
                                        if (sendAsTnef)
                                        {
                                            MailConversionOptions conversionOptions = new MailConversionOptions();
                                            conversionOptions.ConvertAsTnef = true;
                                            MailMessage tnefMessage = mapiMessage.ToMailMessage(conversionOptions);
                                            try
                                            {
                                                tnefMessage.BodyEncoding = Encoding.UTF8;
                                                tnefMessage.SubjectEncoding = Encoding.UTF8;
                                            }
                                            catch
                                            {
                                            }
                                            // Client is the form's Exchange client. The appended
                                            // item is then flagged as read, and a failure to set
                                            // the flag does not undo the count.
                                            string itemId = Client.AppendMessage(exchangeFolder.Uri, tnefMessage);
                                            try
                                            {
                                                Client.SetReadFlag(itemId, true);
                                            }
                                            catch
                                            {
                                            }
                                            exportedCount++;
                                        }
                                        else
                                        {
                                            string itemId = Client.AppendMessage(exchangeFolder.Uri, mail);
                                            try
                                            {
                                                Client.SetReadFlag(itemId, true);
                                            }
                                            catch
                                            {
                                            }
                                            exportedCount++;
                                        }
                                    }
                                    catch (Exception appendError)
                                    {
                                        // Any append error asks for another pass. If the message
                                        // contains one resource string, or another one while
                                        // operationMode is 24, the connection and target folder
                                        // are rebuilt through ConnectAndEnsureFolder, which
                                        // updates exchangeFolder by ref. Other errors wait five
                                        // seconds before retrying.
                                        retry = true;
                                        if (appendError.Message.IndexOf(ResourceStrings.GetString(23582), 0) != -1 ||
                                            (appendError.Message.IndexOf(ResourceStrings.GetString(23661), 0) != -1 && operationMode == 24))
                                        {
                                            ConnectAndEnsureFolder(iSavingType, impersonatedUser, ref exchangeFolder, lastTargetFolder,
                                                exchangeMailboxAddress, useOAuthLogin, useImpersonationLogin, useAutodiscoverLookup,
                                                preserveFolderStructure, skipDuplicateItems, includeSubfolders);
                                        }
                                        else
                                        {
                                            System.Threading.Thread.Sleep(5000);
                                        }
                                    }
                                }
                            }
                            else if (iSavingType == 12)
                            {
                                // Type 12 writes through mboxWriter as it stands: this method does
                                // not open it for this type, so it must already be open when the
                                // loop starts. It is disposed after the loop.
                                mboxWriter.WriteMessage(mail);
                                exportedCount++;
                            }
                            else if (iSavingType == 16)
                            {
                                // Type 16 stages an EML file in tempFolderPath and measures it. It
                                // then copies it to a name made of processed, the message name,
                                // the store name and the byte size.
                                string tempEmlPath = tempFolderPath + processed.ToString() + indexSeparator + ResourceStrings.GetString(31818);
                                if (File.Exists(tempEmlPath))
                                {
                                    File.Delete(tempEmlPath);
                                }
                                mail.Save(tempEmlPath, SaveOptions.DefaultEml);
                                if (File.Exists(tempEmlPath))
                                {
                                    long fileSize = new FileInfo(tempEmlPath).Length;
                                    string storeName = string.Empty;
                                    // The store name is the last segment of strTreePath without
                                    // its extension: a tree path ending in Archive.pst gives
                                    // Archive. A path with no backslash leaves the store name
                                    // empty.
                                    int storeNameStart = strTreePath.LastIndexOf('\\');
                                    if (storeNameStart != -1)
                                    {
                                        storeName = strTreePath.Substring(storeNameStart + 1);
                                        int extensionStart = storeName.LastIndexOf('.');
                                        if (extensionStart != -1)
                                        {
                                            storeName = storeName.Substring(0, extensionStart);
                                        }
                                    }
                                    string fileName = BuildFileName(mapiMessage, mail, processed);
                                    string partSeparator = ResourceStrings.GetString(21619);
                                    string sizeSeparator = ResourceStrings.GetString(31835);
                                    string sizeExtension = ResourceStrings.GetString(31842);
                                    string outputPath = string.Concat(folderPath, separator, processed.ToString(), partSeparator, fileName,
                                        partSeparator, storeName, sizeSeparator, fileSize.ToString(), sizeExtension);
                                    // The full name is tested by creating and deleting an empty
                                    // file. If that fails, for example because the name is too
                                    // long or has bad characters, a short name of processed, the
                                    // size separator, the size and the extension is used.
                                    try
                                    {
                                        using (File.Create(outputPath))
                                        {
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    if (File.Exists(outputPath))
                                    {
                                        File.Delete(outputPath);
                                    }
                                    else
                                    {
                                        outputPath = string.Concat(folderPath, separator, processed.ToString(), sizeSeparator, fileSize.ToString(), sizeExtension);
                                    }
                                    // The copy overwrites any file already at the output path, and
                                    // the staged EML is then removed.
                                    File.Copy(tempEmlPath, outputPath, true);
                                    File.Delete(tempEmlPath);
                                    exportedCount++;
                                }
                            }
                            else if (iSavingType == 17)
                            {
                                try
                                {
                                    // Each calendar item is saved as ICS, read back as UTF-8,
                                    // cleared of one resource substring and appended to one
                                    // combined file for the folder. A separator string goes in
                                    // before the item only when the combined file already exists.
                                    string itemPath = string.Concat(folderPath, separator, ResourceStrings.GetString(31550), processed.ToString(), ResourceStrings.GetString(31569));
                                    string combinedPath = folderPath + separator + ResourceStrings.GetString(31578) + ResourceStrings.GetString(31569);
                                    // A message that is not a calendar item makes this cast throw,
                                    // and the outer catch skips it uncounted.
                                    MapiCalendar calendar = (MapiCalendar)mapiMessage.ToMapiMessageItem();
                                    if (calendar != null)
                                    {
                                        calendar.Save(itemPath, Aspose.Email.Calendar.AppointmentSaveFormat.Ics);
                                        try
                                        {
                                            string calendarText = Encoding.UTF8.GetString(File.ReadAllBytes(itemPath));
                                            calendarText = calendarText.Replace(ResourceStrings.GetString(31851), "");
                                            if (File.Exists(combinedPath))
                                            {
                                                File.AppendAllText(combinedPath, ResourceStrings.GetString(31307));
                                            }
                                            File.AppendAllText(combinedPath, calendarText);
                                            File.Delete(itemPath);
                                        }
                                        catch
                                        {
                                        }
                                        exportedCount++;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 18)
                            {
                                try
                                {
                                    // Contacts follow the calendar pattern. Each one is saved as
                                    // vCard and appended to a combined file, with the separator
                                    // string between entries but not before the first.
                                    string itemPath = string.Concat(folderPath, separator, ResourceStrings.GetString(31872), processed.ToString(), ResourceStrings.GetString(31889));
                                    string combinedPath = folderPath + separator + ResourceStrings.GetString(31898) + ResourceStrings.GetString(31889);
                                    // A non-contact item makes this cast throw and is skipped
                                    // without being counted.
                                    MapiContact contact = (MapiContact)mapiMessage.ToMapiMessageItem();
                                    if (contact != null)
                                    {
                                        contact.Save(itemPath, ContactSaveFormat.VCard);
                                        try
                                        {
                                            string contactText = Encoding.UTF8.GetString(File.ReadAllBytes(itemPath));
                                            if (File.Exists(combinedPath))
                                            {
                                                File.AppendAllText(combinedPath, ResourceStrings.GetString(31307));
                                            }
                                            File.AppendAllText(combinedPath, contactText);
                                            File.Delete(itemPath);
                                        }
                                        catch
                                        {
                                        }
                                        exportedCount++;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 19)
                            {
                                try
                                {
                                    // The CSV file is created with its header row from resources
                                    // the first time. After that, each message adds the separator
                                    // string and then its row, so the header is written only while
                                    // the file is missing.
                                    string csvPath = folderPath + separator + ResourceStrings.GetString(31921) + ResourceStrings.GetString(31938);
                                    if (!File.Exists(csvPath))
                                    {
                                        File.WriteAllText(csvPath, ResourceStrings.GetString(31947), Encoding.UTF8);
                                    }
                                    string csvRow = BuildCsvRow(mapiMessage, mail, folderPath);
                                    File.AppendAllText(csvPath, ResourceStrings.GetString(31307));
                                    File.AppendAllText(csvPath, csvRow);
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 20)
                            {
                                // For ODT, the message is saved as EML and loaded again, and the
                                // reloaded copy is used for the HTML, the attachments and the
                                // conversion. The original MapiMessage still supplies the header's
                                // delivery time.
                                string emlPath = folderPath + tempPrefix + processed.ToString() + emlExtension;
                                mail.Save(emlPath, SaveOptions.DefaultEml);
                                try
                                {
                                    MailMessage reloadedMessage = MailMessage.Load(emlPath);
                                    string htmlPath = folderPath + tempPrefix + processed.ToString() + htmlExtension;
                                    reloadedMessage.Save(htmlPath, SaveOptions.DefaultHtml);
                                    if (File.Exists(emlPath))
                                    {
                                        File.Delete(emlPath);
                                    }
                                    byte[] htmlBytes = File.ReadAllBytes(htmlPath);
                                    MapiMessage convertedMessage = MapiMessage.FromMailMessage(reloadedMessage);
                                    string attachmentList = SaveAttachmentsToFolder(convertedMessage, folderPath, processed);
                                    string document = BuildHtmlDocument(mapiMessage, reloadedMessage, attachmentList, htmlBytes);
                                    // Unlike the other HTML routes, this branch creates the MAPI
                                    // copy without Unicode conversion options and uses no UTF-8
                                    // MSG staging step.
                                    reloadedMessage.HtmlBody = document;
                                    File.WriteAllBytes(htmlPath, Encoding.UTF8.GetBytes(document));
                                    string documentPath = GetAvailableFilePath(folderPath, BuildFileName(mapiMessage, reloadedMessage, processed), processed, ResourceStrings.GetString(32105));
                                    officeConverter.ConvertFile(htmlPath, documentPath, SautinSoft.UseOffice.eDirection.HTML_to_ODT);
                                    if (File.Exists(htmlPath))
                                    {
                                        File.Delete(htmlPath);
                                    }
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 21)
                            {
                                // IMAP upload uses Chilkat when its checkbox is ticked, otherwise
                                // Aspose when imapProvider is 0, and otherwise MailBee. Each route
                                // stages an EML file to measure it and only uploads messages under
                                // 26214400 bytes (25 × 1024 × 1024).
                                if (useChilkatCheckBox.Checked)
                                {
                                    bool withinLimit = false;
                                    string emlPath = string.Empty;
                                    try
                                    {
                                        emlPath = tempFolderPath + tempFilePrefix + processed.ToString() + emlExtension;
                                        mail.Save(emlPath, SaveOptions.DefaultEml);
                                        if (new FileInfo(emlPath).Length < 26214400L)
                                        {
                                            withinLimit = true;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // The Chilkat loop ends on success, Abort or Ignore. An
                                    // oversized message never uploads, so the user is asked what
                                    // to do for it as well. Retry disconnects, reconnects and logs
                                    // in with the form's settings, then tries again.
                                    while (true)
                                    {
                                        bool uploaded = false;
                                        try
                                        {
                                            if (withinLimit)
                                            {
                                                Chilkat.Email chilkatEmail = new Chilkat.Email();
                                                // The staged EML is loaded into a Chilkat email and
                                                // appended to the mailbox named by folderPath. The
                                                // temporary file is deleted only on success or
                                                // Ignore, so after Abort it stays in the temp
                                                // folder.
                                                if (chilkatEmail.LoadEml(emlPath))
                                                {
                                                    uploaded = clientImapTargetChilkat.AppendMail(folderPath, chilkatEmail);
                                                }
                                            }
                                            if (uploaded)
                                            {
                                                exportedCount++;
                                                File.Delete(emlPath);
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            uploaded = false;
                                        }
                                        // The prompt is modal and top-most, so the loop waits on
                                        // the user. Abort also sets abortRequested, which stops
                                        // the outer loop before the next message.
                                        DialogResult answer = MainWindow.TopMostMessageBox.Show(ResourceStrings.GetString(32114), applicationTitle, MessageBoxButtons.AbortRetryIgnore);
                                        if (answer == DialogResult.Abort)
                                        {
                                            abortRequested = true;
                                            break;
                                        }
                                        if (answer == DialogResult.Retry)
                                        {
                                            try
                                            {
                                                clientImapTargetChilkat.Disconnect();
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                if (clientImapTargetChilkat.Connect(serverHost))
                                                {
                                                    clientImapTargetChilkat.Login(loginUser, loginPassword);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                        {
                                            File.Delete(emlPath);
                                            break;
                                        }
                                    }
                                }
                                else if (imapProvider == 0)
                                {
                                    // With Aspose, the staged file is only used for its size and
                                    // is deleted at once. An oversized message leaves the loop at
                                    // the break below without a prompt and is not counted.
                                    bool withinLimit = false;
                                    try
                                    {
                                        string emlPath = tempFolderPath + tempFilePrefix + processed.ToString() + emlExtension;
                                        mail.Save(emlPath, SaveOptions.DefaultEml);
                                        if (new FileInfo(emlPath).Length < 26214400L)
                                        {
                                            withinLimit = true;
                                        }
                                        File.Delete(emlPath);
                                    }
                                    catch
                                    {
                                    }
                                    while (true)
                                    {
                                        try
                                        {
                                            if (withinLimit)
                                            {
                                                // Only an exception reaches the prompt. Retry throws
                                                // the client away, builds a new one from the form's
                                                // host, port and login with automatic security, and
                                                // selects folderPath again. Since clientImapTarget
                                                // is a parameter, the new client is seen only by
                                                // this call.
                                                clientImapTarget.AppendMessage(folderPath, mail);
                                                exportedCount++;
                                            }
                                            break;
                                        }
                                        catch
                                        {
                                            DialogResult answer = MainWindow.TopMostMessageBox.Show(ResourceStrings.GetString(32114), applicationTitle, MessageBoxButtons.AbortRetryIgnore);
                                            if (answer == DialogResult.Abort)
                                            {
                                                abortRequested = true;
                                                break;
                                            }
                                            if (answer != DialogResult.Retry)
                                            {
                                                break;
                                            }
                                            try
                                            {
                                                clientImapTarget.Dispose();
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                clientImapTarget = new Aspose.Email.Clients.Imap.ImapClient(serverHost, serverPort, loginUser, loginPassword);
                                                clientImapTarget.SecurityOptions = Aspose.Email.Clients.SecurityOptions.Auto;
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                clientImapTarget.SelectFolder(folderPath);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // MailBee uploads the staged EML with the Seen flag and the
                                    // message's own date. As with Chilkat, an oversized message
                                    // ends up at the prompt because uploaded stays false.
                                    bool withinLimit = false;
                                    string emlPath = tempFolderPath;
                                    try
                                    {
                                        emlPath = emlPath + tempFilePrefix + processed.ToString() + emlExtension;
                                        mail.Save(emlPath, SaveOptions.DefaultEml);
                                        if (new FileInfo(emlPath).Length < 26214400L)
                                        {
                                            withinLimit = true;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    while (true)
                                    {
                                        bool uploaded = false;
                                        try
                                        {
                                            if (withinLimit)
                                            {
                                                MailBee.Mime.MailMessage mimeMessage = new MailBee.Mime.MailMessage();
                                                if (mimeMessage.LoadMessage(emlPath))
                                                {
                                                    uploaded = clientImapTargetMailBee.UploadMessage(mimeMessage, folderPath,
                                                        MailBee.ImapMail.MessageFlagSet.SystemFlagsToString(MailBee.ImapMail.SystemMessageFlags.Seen),
                                                        mimeMessage.Date);
                                                }
                                            }
                                            if (uploaded)
                                            {
                                                exportedCount++;
                                                break;
                                            }
                                        }
                                        catch (Exception uploadError)
                                        {
                                            uploaded = false;
                                            // An error whose text contains one resource string, in
                                            // any case, is not shown to the user. The staged EML
                                            // is copied into a local folder under exportRootPath
                                            // that mirrors the IMAP path, with forward slashes
                                            // turned into backslashes. The client is reconnected
                                            // if needed and the loop ends.
                                            if (uploadError.Message.IndexOf(ResourceStrings.GetString(32239), 0, StringComparison.OrdinalIgnoreCase) != -1)
                                            {
                                                try
                                                {
                                                    string fallbackFolder = exportRootPath + separator + folderPath;
                                                    fallbackFolder = fallbackFolder.Replace('/', '\\');
                                                    try
                                                    {
                                                        if (!Directory.Exists(fallbackFolder))
                                                        {
                                                            Directory.CreateDirectory(fallbackFolder);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // The copy is first tried under the message name. If
                                                    // that fails, for example because the name exists or
                                                    // is invalid, it is tried again under the temp
                                                    // prefix and processed index.
                                                    string fallbackPath = fallbackFolder + separator + BuildFileName(mapiMessage, mail, processed) + emlExtension;
                                                    try
                                                    {
                                                        File.Copy(emlPath, fallbackPath);
                                                    }
                                                    catch
                                                    {
                                                        fallbackPath = string.Concat(fallbackFolder, separator, tempFilePrefix, processed.ToString(), emlExtension);
                                                        File.Copy(emlPath, fallbackPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                try
                                                {
                                                    // The replacement client is stored in the parameter,
                                                    // so it is used by later messages in this call but
                                                    // not by the caller.
                                                    if (!clientImapTargetMailBee.IsConnected)
                                                    {
                                                        clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                        ConnectMailBeeClient(clientImapTargetMailBee, folderPath);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                                break;
                                            }
                                        }
                                        DialogResult answer = MainWindow.TopMostMessageBox.Show(ResourceStrings.GetString(32114), applicationTitle, MessageBoxButtons.AbortRetryIgnore);
                                        if (answer == DialogResult.Abort)
                                        {
                                            abortRequested = true;
                                            break;
                                        }
                                        if (answer == DialogResult.Retry)
                                        {
                                            try
                                            {
                                                clientImapTargetMailBee.Disconnect();
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                ConnectMailBeeClient(clientImapTargetMailBee, folderPath);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                        {
                                            // Ignore makes sure a connection is present for the
                                            // next message before moving on, because a failed
                                            // upload may have dropped it.
                                            try
                                            {
                                                if (!clientImapTargetMailBee.IsConnected)
                                                {
                                                    clientImapTargetMailBee = new MailBee.ImapMail.Imap();
                                                    ConnectMailBeeClient(clientImapTargetMailBee, folderPath);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        }
                                    }
                                    // The staged EML is removed after every outcome of the MailBee
                                    // loop.
                                    try
                                    {
                                        File.Delete(emlPath);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (iSavingType == 22)
                            {
                                try
                                {
                                    // Type 22 builds one mbox file per folder without keeping a
                                    // writer open. Each message goes into its own temporary mbox,
                                    // whose lines are then appended to the combined file in
                                    // folderPath named after the folder's last path segment.
                                    string mboxName = string.Empty;
                                    int mboxNameStart = folderPath.LastIndexOf('\\');
                                    if (mboxNameStart != -1)
                                    {
                                        mboxName = folderPath.Substring(mboxNameStart + 1);
                                    }
                                    string mboxExtension = ResourceStrings.GetString(30834);
                                    string singleMboxPath = string.Concat(tempFolderPath, tempBaseName, processed.ToString(), mboxExtension);
                                    // The shared mboxWriter field is used for the single-message
                                    // file and set to null afterwards, so nothing is left open
                                    // between messages.
                                    mboxWriter = new MboxrdStorageWriter(singleMboxPath, false);
                                    mboxWriter.WriteMessage(mail);
                                    mboxWriter.Dispose();
                                    mboxWriter = null;
                                    string combinedMboxPath = folderPath + separator + mboxName + mboxExtension;
                                    FileStream combinedStream;
                                    StreamWriter combinedWriter;
                                    // The combined file is created on first use and opened for
                                    // append after that. The seek to the end matches what Append
                                    // already does.
                                    if (!File.Exists(combinedMboxPath))
                                    {
                                        combinedStream = new FileStream(combinedMboxPath, FileMode.Create);
                                        combinedWriter = new StreamWriter(combinedStream);
                                    }
                                    else
                                    {
                                        combinedStream = new FileStream(combinedMboxPath, FileMode.Append);
                                        combinedStream.Seek(0L, SeekOrigin.End);
                                        combinedWriter = new StreamWriter(combinedStream);
                                    }
                                    StreamReader singleReader = new StreamReader(singleMboxPath);
                                    string line;
                                    // Lines are copied one by one with a bare line feed after
                                    // each, so any CR LF endings in the temporary file become LF
                                    // in the combined mbox.
                                    while ((line = singleReader.ReadLine()) != null)
                                    {
                                        combinedWriter.Write(line);
                                        combinedWriter.Write('\n');
                                    }
                                    singleReader.Close();
                                    combinedWriter.Close();
                                    File.Delete(singleMboxPath);
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 23)
                            {
                                try
                                {
                                    // Type 23 names its output from resource strings and
                                    // processed. ExportMessageAsDocument does the writing, and an
                                    // exception from it leaves the message uncounted.
                                    string outputPath = string.Concat(folderPath, separator, ResourceStrings.GetString(32288), processed.ToString(), ResourceStrings.GetString(32313));
                                    ExportMessageAsDocument(mail, mapiMessage, outputPath, folderPath);
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }
                            else if (iSavingType == 24)
                            {
                                try
                                {
                                    // Type 24 appends straight to the Exchange folder with one
                                    // attempt. Unlike type 11, it does no size check, TNEF
                                    // conversion or retry.
                                    string itemId = Client.AppendMessage(exchangeFolder.Uri, mail);
                                    try
                                    {
                                        Client.SetReadFlag(itemId, true);
                                    }
                                    catch
                                    {
                                    }
                                    exportedCount++;
                                }
                                catch
                                {
                                }
                            }

                            // These deletions share the try block with the branches, so a branch
                            // that throws past its own handlers skips them for that message.
                            try
                            {
                                if (File.Exists(leftoverTempFile))
                                {
                                    File.Delete(leftoverTempFile);
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                // The staged block file from PstFileReader is removed by the same
                                // relative name it was exported under. Files from the extractor
                                // have other paths and stay where they are.
                                string exportedBlockPath = (blockIndex + 1).ToString() + emlExtension;
                                if (File.Exists(exportedBlockPath))
                                {
                                    File.Delete(exportedBlockPath);
                                }
                            }
                            catch
                            {
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                    }
                }

                // Type 4 closes the writer it opened before the loop, with errors ignored. Type 12
                // disposes the writer it was given with no guard, so an exception here reaches the
                // outer catch and skips the log lines.
                if (iSavingType == 4 && mboxWriter != null)
                {
                    try
                    {
                        mboxWriter.Dispose();
                        mboxWriter = null;
                    }
                    catch
                    {
                    }
                }
                else if (iSavingType == 12 && mboxWriter != null)
                {
                    mboxWriter.Dispose();
                    mboxWriter = null;
                }

                try
                {
                    // Two log lines are written: the source path, then the exported count. Since
                    // the loop only runs when totalCount is above zero, the count line normally
                    // includes the total as well, as in exported 23 of 25.
                    string logLine = ResourceStrings.GetString(32322) + strTreePath;
                    WriteLogLine(logLine);
                    if (totalCount > 0)
                    {
                        logLine = string.Concat(ResourceStrings.GetString(32337), ResourceStrings.GetString(14993), exportedCount.ToString(),
                            ResourceStrings.GetString(18736), totalCount.ToString());
                    }
                    else
                    {
                        logLine = ResourceStrings.GetString(32337) + ResourceStrings.GetString(14993) + exportedCount.ToString();
                    }
                    WriteLogLine(logLine);
                }
                catch
                {
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Takes the first non-null of LongFileName, DisplayName and FileName, or an empty string,
        /// and strips any folder part. An attachment named docs/a.txt is saved as a.txt.
        /// </summary>
        private static string GetAttachmentName(MapiAttachment attachment)
        {
            return WithoutFolders(attachment.LongFileName ?? attachment.DisplayName ?? attachment.FileName ?? string.Empty);
        }

        // A name sent with a message, less any folders before it, so that it stays in the folder it is saved into.
        private static string WithoutFolders(string name)
        {
            // When neither separator occurs, LastIndexOfAny returns -1 and Substring(0) keeps the
            // whole name. A name ending in a separator becomes empty.
            return name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Returns a path in folderPath for baseName and extension. If that file exists, the index
        /// is added after an index separator, so base plus extension for index 7 becomes base,
        /// separator, 7, extension. The chosen name is proven by creating and deleting an empty
        /// file; if creation fails, the path falls back to the index plus extension.
        /// </summary>
        private string GetAvailableFilePath(string folderPath, string baseName, int index, string extension)
        {
            string separator = ResourceStrings.GetString(4902);
            string path = folderPath + separator + baseName + extension;
            if (File.Exists(path))
            {
                path = folderPath + separator + baseName + ResourceStrings.GetString(4922) + index.ToString() + extension;
            }
            // The probe shows whether the file system accepts the name, for example its length and
            // characters. Any failure is swallowed and shows up only as the file being absent
            // below.
            try
            {
                using (File.Create(path))
                {
                }
            }
            catch
            {
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            else
            {
                // The fallback name is not checked for an existing file, so the caller's save may
                // overwrite one with the same index.
                path = folderPath + separator + index.ToString() + extension;
            }
            return path;
        }

        /// <summary>
        /// Saves all attachments of message into a resource-named subfolder of folderPath and
        /// creates it on first use. It returns the saved names, each followed by the list separator
        /// string. An exception from one attachment stops the loop and reaches the caller's catch.
        /// </summary>
        private string SaveAttachmentsToFolder(MapiMessage message, string folderPath, int index)
        {
            string separator = ResourceStrings.GetString(4902);
            string attachmentList = string.Empty;
            foreach (MapiAttachment attachment in message.Attachments)
            {
                string attachmentName = GetAttachmentName(attachment);
                string attachmentFolder = folderPath + ResourceStrings.GetString(31500);
                if (!Directory.Exists(attachmentFolder))
                {
                    Directory.CreateDirectory(attachmentFolder);
                }
                string attachmentPath = attachmentFolder + separator + attachmentName;
                // On a clash the name gets the message index and the index separator as a prefix:
                // a second report.pdf from message 12 becomes 12, separator, report.pdf. A clash
                // with that name too is overwritten by Save.
                if (File.Exists(attachmentPath))
                {
                    attachmentName = index.ToString() + ResourceStrings.GetString(4922) + attachmentName;
                    attachmentPath = attachmentFolder + separator + attachmentName;
                }
                attachment.Save(attachmentPath);
                // Empty names still reach Save with the bare folder path but are left out of the
                // returned list.
                if (attachmentName.Length > 0)
                {
                    attachmentList += attachmentName;
                    attachmentList += ResourceStrings.GetString(25865);
                }
            }
            return attachmentList;
        }

        /// <summary>
        /// Builds the full HTML page: an opening block from three resource strings, one line per
        /// header field that has a value, the attachment list, a separator, the original body
        /// decoded as UTF-8, and a closing string. Each field read is wrapped on its own, so a null
        /// sender or subject drops just that line.
        /// </summary>
        private string BuildHtmlDocument(MapiMessage sourceMessage, MailMessage mail, string attachmentList, byte[] htmlBytes)
        {
            string lineEnd = ResourceStrings.GetString(31152);
            string html = ResourceStrings.GetString(30956) + ResourceStrings.GetString(30945) + ResourceStrings.GetString(31100);
            try
            {
                // The delivery time from the MAPI form is preferred and the mail Date is used
                // otherwise. Both are formatted with ToString in the current culture.
                if (sourceMessage.DeliveryTime.ToString().Length > 0)
                {
                    html = html + ResourceStrings.GetString(31131) + sourceMessage.DeliveryTime.ToString() + lineEnd;
                }
                else if (mail.Date.ToString().Length > 0)
                {
                    html = html + ResourceStrings.GetString(31131) + mail.Date.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            // From, To and Subject go in when their text is non-empty. CC and Bcc go in when they
            // hold at least one address. Each line is a resource label, the value and lineEnd.
            try
            {
                if (mail.From.ToString().Length > 0)
                {
                    html = html + ResourceStrings.GetString(31173) + mail.From.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            try
            {
                if (mail.To.ToString().Length > 0)
                {
                    html = html + ResourceStrings.GetString(31194) + mail.To.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            try
            {
                if (mail.CC.Count > 0)
                {
                    html = html + ResourceStrings.GetString(31211) + mail.CC.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            try
            {
                if (mail.Bcc.Count > 0)
                {
                    html = html + ResourceStrings.GetString(31228) + mail.Bcc.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            try
            {
                if (mail.Subject.ToString().Length > 0)
                {
                    html = html + ResourceStrings.GetString(31247) + mail.Subject.ToString() + lineEnd;
                }
            }
            catch
            {
            }
            // The attachment list arrives already joined by the caller, as plain names or as link
            // markup, and is placed as one field after the headers.
            if (attachmentList.Length > 0)
            {
                html = html + ResourceStrings.GetString(31274) + attachmentList + lineEnd;
            }
            html += ResourceStrings.GetString(31307);
            // The body bytes are decoded as UTF-8 whatever encoding Aspose wrote the HTML in. The
            // callers set BodyEncoding to UTF-8 before saving so the two agree.
            html += Encoding.UTF8.GetString(htmlBytes);
            html += ResourceStrings.GetString(31312);
            return html;
        }

        /// <summary>
        /// Connects, logs in and selects folderPath with the form's stored server and login
        /// settings. If Connect or Login returns false, the client is left unselected and no error
        /// is raised, so the caller finds out only when the next upload fails.
        /// </summary>
        private void ConnectMailBeeClient(MailBee.ImapMail.Imap client, string folderPath)
        {
            if (client.Connect(serverHost, serverPort) && client.Login(loginUser, loginPassword))
            {
                client.SelectFolder(folderPath);
                try
                {
                    // With logging enabled, the client's session log goes to a resource-named file
                    // in the install folder with a maximum size of 5242880 bytes (5 × 1024 ×
                    // 1024). Log setup errors are ignored so they cannot undo a good login.
                    if (loggingEnabled)
                    {
                        client.Log.Enabled = true;
                        client.Log.Filename = strInstallationPath + ResourceStrings.GetString(22538);
                        client.Log.MaxSize = 5242880;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
