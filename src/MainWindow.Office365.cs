/*
 * Migrates each mbox file listed in srcMboxFiles into an Exchange mailbox through the shared
 * Client, choosing or creating a destination folder per file and handing that file to
 * ReadFolderStructure. Without impersonation every file targets the mailbox already held in
 * mailboxInfo. With impersonation each file name is matched against mailboxKeys, and the paired
 * SMTP address in cellValues is impersonated before mailboxInfo is reloaded. Fields such as
 * folderInfo, currentFileName, currentFolderName and currentMboxPath are set before each
 * ReadFolderStructure call. After the loop it logs the outcome, restores controls, shows
 * completion messages and opens the report. LoadLocalizedLabels fills label strings according to
 * formatIndex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using PstReader;

namespace PSTConverterWizard
{
    public partial class MainWindow : System.Windows.Forms.Form
    {
        #region MigrateMBox
        /// <summary>
        /// Runs the whole migration loop and the completion reporting; each file's folder choice
        /// must finish before ReadFolderStructure is called, because that call receives folderInfo.
        /// </summary>
        private void ConvertMailboxes()
        {
            
            try
            {
				// Used as the search start in the relative-path scan below, so IndexOf finds the
				// first backslash at or after the end of the source directory prefix; e.g. with a
				// 7-character prefix "C:\mail", "C:\mail\A\x" yields a slash at 7 and the relative
				// path "A\x".
				int nStartIndex = strSourceDirectory.Length;
				bool folderMigrated = true;

				// Remembers the previous impersonated mailbox so the two log lines are written
				// only when the target mailbox changes from one file to the next.
				string lastMailbox = string.Empty;
				string lastSourceName = string.Empty;
				
                //Read each folder from the Source Folder List
               for (int i = 0; i < srcMboxFiles.Count; i++)
                {
                    try
                    {
						// Checked once per file, so a stop request takes effect between files and
						// the summary code after the loop still runs.
						if (abortRequested)
						{
							break;
						}

						string strInbox = string.Empty;
						
					
						// A path with no backslash leaves strInbox empty and currentFileName
						// unchanged from the previous file.
						int nLastSlash = srcMboxFiles[i].LastIndexOf('\\');
						if (nLastSlash != -1)
						{
							strInbox = srcMboxFiles[i].Substring(nLastSlash + 1);
							
							currentFileName = strInbox;
						}

						// One destination folder name per source file: the textbox text, resource
						// string 18736, then the file name.
						string strNewInbox = destinationTextBox.Text + ResourceStrings.GetString(18736) + strInbox;
						currentFolderName = strNewInbox;

                        if (!impersonateCheckBox.Checked)
                        {
                            //if the file path exist then get the Folder info if folder doesn't exist then create folder in Mailbox 
                            if (createFolderCheckBox.Checked)
                            {
                                // When the checkbox is set, items go under the mailbox root
                                // folder; otherwise a folder named strNewInbox is looked up and
                                // created only if FolderExists returns a null folderInfo.
                                folderInfo = Client.GetFolderInfo(mailboxInfo.RootUri);
                            }
                            else
                            {
                                Client.FolderExists(mailboxInfo.RootUri, strNewInbox, out folderInfo);
                                if (folderInfo == null)
                                    folderInfo = Client.CreateFolder(mailboxInfo.RootUri, strNewInbox);
                            }
                        }
                        else
						{

							if (impersonateCheckBox.Checked)
							{
								try
								{
									
									string mailbox = String.Empty;
									

									string sourceName = srcMboxFiles[i];

									int nSourceSlash = sourceName.LastIndexOf('\\');
									if (nSourceSlash != -1)
									{
										sourceName = sourceName.Substring(nSourceSlash + 1);
									}

									// First matching key wins, compared case-insensitively as a
									// prefix in either direction; e.g. "user1.mbox" matches key
									// "user1" through the first test. The second test scans
									// sourceName.Length characters of the key, which throws when
									// the key is shorter, and the empty catch then moves on to the
									// next key.
									for (int k = 0; k < mailboxKeys.Count; k++)
									{
										try
										{
											if ((sourceName.IndexOf(mailboxKeys[k], 0, sourceName.Length, StringComparison.OrdinalIgnoreCase) == 0) || (mailboxKeys[k].IndexOf(sourceName, 0, sourceName.Length, StringComparison.OrdinalIgnoreCase) == 0))
											{
												mailbox = cellValues[k];
												break;
											}
										}
										catch
										{
										}
									}

									// A file whose mapped mailbox equals resource string 5445 is
									// skipped entirely and gets no ReadFolderStructure call.
									if (mailbox != ResourceStrings.GetString(5445))
									{
										try
										{
											// Impersonation must come before GetMailboxInfo so
											// that mailboxInfo.RootUri points into the
											// impersonated mailbox; any failure here skips the
											// file through the continue in the catch.
											Client.ImpersonateUser(ItemChoice.SmtpAddress, mailbox);
											

											mailboxInfo = Client.GetMailboxInfo(mailbox);

											if (mailbox != lastMailbox)
											{
												if (mailbox.Length > 0)
												{
													try
													{
														string strLogmsg = ResourceStrings.GetString(23668) + ResourceStrings.GetString(14993) + sourceName;
														WriteLogLine(strLogmsg);
														strLogmsg = ResourceStrings.GetString(23943) + ResourceStrings.GetString(14993) + mailbox;
														WriteLogLine(strLogmsg);
													}
													catch
													{
													}
												}
												
												lastSourceName = sourceName;
												lastMailbox = mailbox;
											}
										}
										catch
										{
											continue;
										}
									}
									else
									{
										continue;
									}

									if (createFolderCheckBox.Checked)
									{
										try
										{
											string strRelativePath = string.Empty;
											string strFirstFolder = string.Empty;

											// Compares every file's relative path against the
											// first file's leading segment, cut at resource string
											// 4902, and stops at the first mismatch; the result
											// does not change folderInfo, which is set to the root
											// afterwards either way.
											for (int t = 0; t < srcMboxFiles.Count; t++)
											{
												int nSlash = srcMboxFiles[t].IndexOf('\\', nStartIndex);
												if (nSlash != -1)
												{
													strRelativePath = srcMboxFiles[t].Substring(nSlash + 1);
													if (t > 0)
													{
														if (strRelativePath.IndexOf(strFirstFolder, 0) != 0)
														{
															folderMigrated = false;
															break;
														}
													}
													else
													{
														strFirstFolder = strRelativePath;
														nSlash = strFirstFolder.IndexOf(ResourceStrings.GetString(4902), 0);
														if (nSlash != -1)
														{
															strFirstFolder = strFirstFolder.Substring(0, nSlash);
														}
													}
												}
											}
										}
										catch
										{
										}

										folderInfo = Client.GetFolderInfo(mailboxInfo.RootUri);
									}
									else
									{
										//Check the Folder exist if not create Folder
										Client.FolderExists(mailboxInfo.RootUri, strNewInbox, out folderInfo);
										if (folderInfo == null)
											folderInfo = Client.CreateFolder(mailboxInfo.RootUri, strNewInbox);
									}
								}
								catch
								{
									// Any failure while mapping, impersonating or choosing a
									// folder skips this file and moves to the next one.
									continue;
								}
							}
						}

						// Recorded just before the read so code running inside ReadFolderStructure
						// sees the path of the file being processed.
						currentMboxPath = srcMboxFiles[i];
						
						ReadFolderStructure(24, null, "", srcMboxFiles[i], "", folderInfo, null, null, null);						
                    }
                    catch (System.Exception ex)
                    {
						// An exception for one file ends the whole run: the message is shown,
						// controls are restored and the method returns without the completion
						// messages or the report.
						System.Windows.Forms.MessageBox.Show(ex.Message);
						RestoreControls();
                        return;
                    }					
                }

				//Close the reader
                if (personalStorage != null)
                    personalStorage.Dispose();

				string completeMigrationMsg;

				// The completion text depends only on whether a stop was requested, not on how
				// many files were actually imported.
				if (abortRequested)
				{					
					completeMigrationMsg = ResourceStrings.GetString(21949);
				}
				else
				{
					completeMigrationMsg = ResourceStrings.GetString(21988);
				}

                //Display the folder name that has been Extracted and Pushed into the Exchange mailbox (Folder name)
				string destination = destinationTextBox.Text.Trim();

				// With the checkbox set, items went into the root folder, so the destination shown
				// and logged is empty.
				if (createFolderCheckBox.Checked)
					destination = String.Empty;

				completeMigrationMsg = completeMigrationMsg + ResourceStrings.GetString(23980) + destination;

				//Report validation
				try
				{
					// Logging failures are swallowed so that they cannot prevent RestoreControls
					// and the completion message from running.
					string strLogMsg = ResourceStrings.GetString(24116)+ destination;
					WriteLogLine(strLogMsg);
					if (abortRequested)
					{
						WriteLogLine(ResourceStrings.GetString(22163));
					}
					else
					{
						WriteLogLine(ResourceStrings.GetString(22218));
					}
				}
				catch
				{
				}

                //Display message         				
				RestoreControls();
				
				MainWindow.TopMostMessageBox.Show(completeMigrationMsg, applicationTitle);

				// When showSummary is set, a second message box follows the completion message.
				if (showSummary)
				{
					completeMigrationMsg = ResourceStrings.GetString(22303);
					MainWindow.TopMostMessageBox.Show(completeMigrationMsg, applicationTitle);
				}
				// The report is opened with resource string 22513 as the program only if the file
				// exists under the installation path.
				string reportPath = strInstallationPath + ReportName;

                //Open the report file
                if (System.IO.File.Exists(reportPath))
                    System.Diagnostics.Process.Start(ResourceStrings.GetString(22513), reportPath);              
            }
            catch (System.Exception ex)
            {
                // Catches failures outside the per-file loop, such as in the summary steps, and
                // still restores the controls.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                RestoreControls();
            }
            
        }

		/// <summary>
		/// Assigns the label texts for formatIndex 1 to 8 through the ref parameters; any other
		/// value leaves every argument unchanged. Only index 1 sets strNewMBName_Label, so for
		/// indices 2 to 8 the caller's value is kept. Several indices share entries, e.g. 24622 for
		/// 3, 5 and 6.
		/// </summary>
		private void LoadLocalizedLabels(ref string strDescription, ref string strSourceFound, ref string strMailSource_Label, ref string strCheckMailSource, ref string strNewMBName_Label, ref string strGroupBoxText, ref string strMigrateAll_Label)
		{
			if (formatIndex == 1)
			{
				strDescription = ResourceStrings.GetString(24191);

				strSourceFound = ResourceStrings.GetString(24226);
				strMailSource_Label = ResourceStrings.GetString(24247);
				strCheckMailSource = ResourceStrings.GetString(24270);
				strNewMBName_Label = ResourceStrings.GetString(24289);
				strGroupBoxText = ResourceStrings.GetString(24320);
				strMigrateAll_Label = ResourceStrings.GetString(24333);
			}
			else
			{
				if (formatIndex == 2)
				{
					strDescription = ResourceStrings.GetString(24364);

					strSourceFound = ResourceStrings.GetString(24401);
					strMailSource_Label = ResourceStrings.GetString(24438);
					strCheckMailSource = ResourceStrings.GetString(24465);
					strGroupBoxText = ResourceStrings.GetString(24486);
					strMigrateAll_Label = ResourceStrings.GetString(24507);
				}
				else
				{
					if (formatIndex == 3)
					{
						strDescription = ResourceStrings.GetString(24524);

						strSourceFound = ResourceStrings.GetString(24559);

						strMailSource_Label = ResourceStrings.GetString(24582);
						strCheckMailSource = ResourceStrings.GetString(24605);

						strGroupBoxText = ResourceStrings.GetString(24622);
						strMigrateAll_Label = ResourceStrings.GetString(24639);
					}
					else
					{
						if (formatIndex == 4)
						{
							strDescription = ResourceStrings.GetString(24656);

							strSourceFound = ResourceStrings.GetString(24697);

							strMailSource_Label = ResourceStrings.GetString(24734);
							strCheckMailSource = ResourceStrings.GetString(24769);

							strGroupBoxText = ResourceStrings.GetString(24786);
							strMigrateAll_Label = ResourceStrings.GetString(24807);
						}
						else
						{
							if (formatIndex == 5)
							{
								strDescription = ResourceStrings.GetString(24826);

								strSourceFound = ResourceStrings.GetString(24849);

								strMailSource_Label = ResourceStrings.GetString(24862);
								strCheckMailSource = ResourceStrings.GetString(24875);

								strGroupBoxText = ResourceStrings.GetString(24622);
								strMigrateAll_Label = ResourceStrings.GetString(24888);
							}
							else
							{
								if (formatIndex == 6)
								{
									strDescription = ResourceStrings.GetString(24907);

									strSourceFound = ResourceStrings.GetString(24944);
									strMailSource_Label = ResourceStrings.GetString(24959);
									strCheckMailSource = ResourceStrings.GetString(24972);
									strGroupBoxText = ResourceStrings.GetString(24622);
									strMigrateAll_Label = ResourceStrings.GetString(24888);
								}
								else
								{
									if (formatIndex == 7)
									{
										strDescription = ResourceStrings.GetString(24983);

										strSourceFound = ResourceStrings.GetString(24998);
										strMailSource_Label = ResourceStrings.GetString(25029);
										strCheckMailSource = ResourceStrings.GetString(25060);

										strGroupBoxText = ResourceStrings.GetString(24786);
										strMigrateAll_Label = ResourceStrings.GetString(25071);
									}
									else
									{
										if (formatIndex == 8)
										{
											strDescription = ResourceStrings.GetString(25088);

											strSourceFound = ResourceStrings.GetString(25107);
											strMailSource_Label = ResourceStrings.GetString(25126);
											strCheckMailSource = ResourceStrings.GetString(25143);
											strGroupBoxText = ResourceStrings.GetString(25164);
											strMigrateAll_Label = ResourceStrings.GetString(25183);
										}
									}
								}
							}
						}
					}
				}
			}
		}
        #endregion

    }
}
