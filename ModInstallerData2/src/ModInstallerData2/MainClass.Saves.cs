/*
 * Keeps snapshots of the game's save files in a zip archive, with a saves.xml index, and copies
 * them to and from the profile folder. SavesLoadArchive reads that index on a background worker
 * into the shared saves dictionary, keyed by Index, and builds the list buttons. When it finds
 * old-layout entries, it rewrites the index in the Item-based layout. SavesAddCurrent, SavesDelete
 * and SavesUse first check the profile path through SavesVerifyPath, then edit or read saves.xml;
 * adding and deleting end by reloading the list. SelectProfilePath and SavesUse persist
 * profilePath, platformType and savesLastSlot through SavesSaveSettings.
 */
#nullable disable

using ModInstallerData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ModInstallerData2
{
	public partial class MainClass
	{
		/// <summary>
		/// Rebuilds the saves dictionary and the list's buttons from the archive. When the archive
		/// file is missing, it creates one holding only an empty index and leaves the list
		/// untouched. The dictionary is replaced at once, so it is empty while the worker runs.
		/// </summary>
		void SavesLoadArchive(ItemsControl savesList)
		{
			Logging.Write("Loading saves...");

			// Set when any Save element uses the old attribute layout; it triggers the index
			// rewrite below.
			bool usesOld = false;
			saves = new Dictionary<long, SavesEntry>();
			var buttons = new List<ListButton>();
			if (File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile))
			{
				// The window stays disabled and the loading dialog stays open until
				// RunWorkerCompleted undoes both, which happens on success and on error alike.
				window.IsEnabled = false;
				headerPictureViewerBg.Visibility = Visibility.Visible;
				var waiter = showDialogLoading(Languages.GetString(47110), Languages.GetString(44001));
				var worker = new BackgroundWorker();
                worker.DoWork += (o, ea) =>
				{
					// Update mode is needed because old-layout indexes are rewritten in place.
					using var archive = ZipFile.Open(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile, ZipArchiveMode.Update);
					// The name is matched case-insensitively on the full path. SingleOrDefault
					// throws if two entries match, and the exception surfaces as ea.Error.
					var entry = archive.Entries.Where(a => a.FullName.ToLowerInvariant() == "saves.xml").SingleOrDefault();

					if (entry != null)
					{
						var stream = entry.Open();
						var xDoc = XDocument.Load(stream);
						stream.Close();
						XElement xRoot = xDoc.Element("ModInstallerSaves");
						var savesElem = xRoot.Elements("Save");
						// If anything, we have a savegames file representation
						if (savesElem.Any())
						{
							// Old-layout saves store no Index, so they get consecutive tick values
							// starting from now; for example, three old saves get now, now+1 and
							// now+2.
							long cIndex = DateTime.Now.Ticks;
							// Elements are processed last-first, so the last Save element in the
							// file receives the smallest synthesized index.
							savesElem = savesElem.Reverse();
							foreach (var item in savesElem)
							{
								SavesEntry save = new SavesEntry();
								save.Files = new List<string>();
								save.Times = new List<string>();
								save.Sizes = new List<string>();
								save.IDs = new List<string>();
								// A Save without Item children is the old layout: exactly two
								// archive entries named by file1 and file2, mapped to the first
								// two names in savesFiles.
								if (item.Element("Item") == null)
                                {
									string name = item.Attribute("name").Value;
									string fname1 = item.Attribute("file1").Value;
									string fname2 = item.Attribute("file2").Value;
									// If a named entry is missing, SingleOrDefault yields null and
									// reading Length throws, which aborts the whole load.
									long size1 = archive.Entries.Where(e => e.Name == fname1).SingleOrDefault().Length;
									long size2 = archive.Entries.Where(e => e.Name == fname2).SingleOrDefault().Length;

									save.Name = name;
									save.Index = cIndex;
									save.Files.Add(sharedFunctions.savesFiles[0]);
									save.Files.Add(sharedFunctions.savesFiles[1]);
									save.Times.Add(item.Attribute("changeTime1").Value);
									save.Times.Add(item.Attribute("changeTime2").Value);
									save.Sizes.Add(Helpers.ShowSizekB(size1));
									save.Sizes.Add(Helpers.ShowSizekB(size2));
									save.IDs.Add(fname1);
									save.IDs.Add(fname2);
									usesOld = true;
								}
								else
								{
									save.Name = item.Attribute("Name").Value;
									// New-layout saves keep their stored Index. A duplicate index
									// makes saves.Add throw.
									save.Index = long.Parse(item.Attribute("Index").Value);

									// The four lists stay parallel: position i in Files, Times,
									// Sizes and IDs always describes the same archived file.
									foreach (var xitem in item.Elements("Item"))
									{
										var itemId = xitem.Attribute("ID").Value;
										long size = archive.Entries.Where(e => e.Name == itemId).SingleOrDefault().Length;
										save.Files.Add(xitem.Attribute("Name").Value);
										save.Times.Add(xitem.Attribute("Time").Value);
										save.Sizes.Add(Helpers.ShowSizekB(size));
										save.IDs.Add(itemId);
									}
                                }

								saves.Add(save.Index, save);

								// The counter advances for every save, including new-layout ones,
								// so synthesized indexes can skip values.
								cIndex++;
							}
						}

						if(usesOld)
                        {
							// The whole index is regenerated from the dictionary in the new
							// layout. Sizes are not written because they are read from entry
							// lengths on each load.
							xRoot.Elements().Remove();
							foreach (var item in saves)
							{
								XElement saveElement = new XElement("Save");
								saveElement.Add(new XAttribute("Name", item.Value.Name));
								saveElement.Add(new XAttribute("Index", item.Value.Index));

								for(int i = 0; i < item.Value.Files.Count; ++i)
								{
									XElement itemElement = new XElement("Item");
									itemElement.Add(new XAttribute("Name", item.Value.Files[i]));
									itemElement.Add(new XAttribute("Time", item.Value.Times[i]));
									itemElement.Add(new XAttribute("ID", item.Value.IDs[i]));
									saveElement.Add(itemElement);
								}

								xRoot.Add(saveElement);
							}

							// An archive entry cannot be rewritten in place here, so the old
							// saves.xml is deleted and a fresh entry with the same name is
							// created.
							entry.Delete();
							var nstream = archive.CreateEntry("saves.xml").Open();
							xDoc.Save(nstream);
                        }
					}

					// Each button carries the save's Index as its ID, matching the long key that
					// SavesDelete and SavesUse take.
					foreach (var item in saves)
					{
						buttons.Add(new ListButton()
						{
							ButtonContent = item.Value.Name,
							ButtonID = item.Value.Index.ToString(),
							ButtonState = LBState.Nothing,
							ButtonStyle = System.Windows.Application.Current.FindResource("ListButton") as Style
						});
					}

					archive.Dispose();
				};

                worker.RunWorkerCompleted += (o, ea) =>
                {
					waiter.Close();
					headerPictureViewerBg.Visibility = Visibility.Hidden;
					window.IsEnabled = true;
					// On failure the list still receives whatever buttons were built before the
					// exception.
					if (ea.Error != null)
					{
						Logging.Write("Can't load saves!" + SharedFunctions.devNote + ea.Error);
						showDialog(Languages.GetString(47110), Languages.GetString(44002), Languages.GetString(52086));
					}
					savesList.ItemsSource = buttons;
					Logging.Write("Saves loaded.");
				};

                worker.RunWorkerAsync();
			}
			else
			{
				// Creates an archive whose only entry is an empty index, so later Update-mode
				// opens find saves.xml.
				var newArchive = ZipFile.Open(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile, ZipArchiveMode.Create);
				XDocument xDoc = new XDocument();
				XElement xRoot = new XElement("ModInstallerSaves");
				xDoc.Add(xRoot);
				var stream = newArchive.CreateEntry("saves.xml").Open();
				xDoc.Save(stream);
				newArchive.Dispose();

				Logging.Write("No savegame file. Created empty archive.");
			}
		}

		/// <summary>
		/// Lets the user pick the profile folder and platform; the dialog starts at the parent of
		/// the current path. If the chosen folder fails the check, the previous path and platform
		/// are restored and the method calls itself to show the dialog again. This repeats until
		/// the user cancels or picks a folder that passes.
		/// </summary>
		public void SelectProfilePath(System.Windows.Controls.Button profilePathB)
		{
            FolderBrowserDialog dialog = new FolderBrowserDialog
            {
                AutoUpgradeEnabled = false,
                Description = Languages.GetString(49620),
                SelectedPath = (profilePath != "") ? Directory.GetParent(profilePath)?.FullName : "",
                ShowNewFolderButton = false
			};

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// A trailing backslash is appended because the rest of the code concatenates the
				// launcher game ID directly onto profilePath.
				string pth = dialog.SelectedPath + "\\";
				// The old values are kept so a failed check can roll back both fields. Answering
				// yes to the first question leads to a second choice between the two uplay values;
				// answering no sets steam.
				string oldPath = profilePath, oldPlatform = platformType;
				// Yes / No check launcher mode
				if (showDialog(Languages.GetString(98501), Languages.GetString(77410), Languages.GetString(99745), yesno: true, Languages.GetString(20013),
					showchoice: false, createExtraButton: true))
				{
					// Ask for uplay (default) or classic UPlay
					if (showDialog(Languages.GetString(48746), Languages.GetString(39402),
						Languages.GetString(95012), yesno: true, Languages.GetString(81102), showchoice: false, createExtraButton: true))
                    {
						platformType = "uplay";
					}
					else
					{
						platformType = "uplay_ru";
					}
				}
				else
                {
					platformType = "steam";
                }

				Logging.Write("Saves path " + pth);

				// Set path temporarily
				profilePath = pth;
				// SavesVerifyPath checks the profilePath and platformType fields, which is why
				// both are assigned before the call.
				if (SavesVerifyPath(pth))
				{
					profilePathB.Content = pth;
					profilePath = pth;
					SavesSaveSettings();

				}
				else
				{
					profilePath = oldPath;
					platformType = oldPlatform;
					SelectProfilePath(profilePathB);
				}
			}
		}

		/// <summary>
		/// Passes when profilePath plus the game ID for the current platformType is an existing
		/// directory. Otherwise it logs, shows an error dialog and returns false. The argument only
		/// appears in the log message.
		/// </summary>
		bool SavesVerifyPath(string pth)
		{
			if (!Directory.Exists(profilePath + sharedFunctions.GetLauncherGameID(platformType)))
			{
				Logging.Write("Incorrect saves path " + pth);
				showDialog(Languages.GetString(42004), Languages.GetString(77896), Languages.GetString(52086), yesno: false, "", showchoice: false, createExtraButton: true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Copies the current save files into the archive under a new Save element named by user
		/// input, then reloads the list.
		/// </summary>
		public void SavesAddCurrent(ItemsControl savesList)
		{
			if (!SavesVerifyPath(profilePath))
				return;

			string name;
			if (showInputDialog(Languages.GetString(45630), Languages.GetString(44522), Languages.GetString(77586), Languages.GetString(65869), out name))
			{
                using ZipArchive archive = ZipFile.Open(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile, ZipArchiveMode.Update);
                var entry = archive.Entries.Where(a => a.FullName.ToLowerInvariant() == "saves.xml").SingleOrDefault();

                if (entry != null)
                {
                    var stream = entry.Open();
                    var xDoc = XDocument.Load(stream);
                    stream.Close();

					// Every entry ID known from the loaded saves is collected and passed to
					// Helpers.RandomString for each new ID.
					List<string> ids = new List<string>();
					foreach(var item in saves)
                    {
						ids.AddRange(item.Value.IDs);
                    }

					XElement newNode = new XElement("Save");
					newNode.Add(new XAttribute("Name", name));
					// The current tick count becomes the Index, and after the reload it is the
					// dictionary key.
					newNode.Add(new XAttribute("Index", DateTime.Now.Ticks.ToString()));

					// Files absent from the profile folder are skipped, so a save can hold fewer
					// items than savesFiles has names.
					for(int i = 0; i < sharedFunctions.savesFiles.Length; ++i)
                    {
						var fname = sharedFunctions.savesFiles[i];
						var path = profilePath + sharedFunctions.GetLauncherGameID(platformType) + "\\" + fname;
						// The last-write time is stored as ticks and restored onto the file by
						// SavesUse.
						var ctime = File.GetLastWriteTime(path).Ticks;
						var newid = Helpers.RandomString(ids);
						if (File.Exists(path))
						{
							archive.CreateEntryFromFile(path, newid);
							XElement newItem = new XElement("Item");
							newItem.Add(new XAttribute("Name", fname));
							newItem.Add(new XAttribute("Time", ctime.ToString()));
							newItem.Add(new XAttribute("ID", newid));
							newNode.Add(newItem);
                        }
					}

                    xDoc.Element("ModInstallerSaves").Add(newNode);
                    
					entry.Delete();
                    Stream nstream = archive.CreateEntry("saves.xml").Open();
                    xDoc.Save(nstream);

					// Disposing here writes the archive to disk before SavesLoadArchive reopens
					// the same file.
					archive.Dispose();

					SavesLoadArchive(savesList);
					Logging.Write("Added new savegame file " + name);
				}
            }
		}

		/// <summary>
		/// After confirmation, removes one save's Save element and each of its file entries.
		/// Returns silently when the path check fails or the key is unknown.
		/// </summary>
		public void SavesDelete(long selected, ItemsControl savesList)
		{
			if (!SavesVerifyPath(profilePath))
				return;

			if (!saves.Any())
				return;

			if (!saves.ContainsKey(selected))
				return;

			string name = saves[selected].Name;

			if (showDialog(Languages.GetString(88024), Languages.GetString(70558, new LangRepl() { { "savegame", name } }), Languages.GetString(39552),
				yesno: true, Languages.GetString(49607), showchoice: false, createExtraButton: true))
			{
				using ZipArchive archive = ZipFile.Open(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile, ZipArchiveMode.Update);
				var entry = archive.Entries.Where(a => a.FullName.ToLowerInvariant() == "saves.xml").SingleOrDefault();

				if (entry != null)
				{
					var stream = entry.Open();
					var xDoc = XDocument.Load(stream);
					stream.Close();
					// Single throws unless exactly one Save element has this Index.
					var targetNode = xDoc.Element("ModInstallerSaves").Elements("Save").Where(s => s.Attribute("Index").Value == saves[selected].Index.ToString()).Single();
					targetNode.Remove();

					foreach(var id in saves[selected].IDs)
                    {
						// Entries are found by the same IDs that the save's Item elements
						// recorded.
						var saveEntry = archive.GetEntry(id);
						saveEntry.Delete();
                    }

					entry.Delete();
					Stream nstream = archive.CreateEntry("saves.xml").Open();
					xDoc.Save(nstream);

					archive.Dispose();

					SavesLoadArchive(savesList);
					Logging.Write("Deleted savegame file " + name);
				}
			}
		}
		
		/// <summary>
		/// Extracts the chosen save's files into the profile's game folder, overwriting existing
		/// files, and sets all three timestamps to the stored ticks. It requires the game
		/// executable to exist first.
		/// </summary>
		public void SavesUse(long selected, TextBlock lastSave)
		{
			if(!SavesVerifyPath(profilePath))
				return;

			// The game root is found by removing the data path, main file name and ".fat" from
			// FatPath; then bin\ and the executable name are appended.
			if (!File.Exists(sharedFunctions.FatPath.Replace(sharedFunctions.FCDataPath + sharedFunctions.FCMainModifyFile + ".fat", "") + "bin\\" + sharedFunctions.FCExe))
			{
				showDialog(Languages.GetString(55604), Languages.GetString(14104), Languages.GetString(52086), yesno: false, "", showchoice: false, createExtraButton: true);
				return;
			}

			if (showDialog(Languages.GetString(55604), Languages.GetString(11000), Languages.GetString(39552),
				yesno: true, Languages.GetString(49607), showchoice: false, createExtraButton: true))
			{
				try
				{
					using ZipArchive archive = ZipFile.OpenRead(SharedFunctions.BaseDir + sharedFunctions.FCSavesFile);
					var entry = archive.Entries.Where(a => a.FullName.ToLowerInvariant() == "saves.xml").SingleOrDefault();

					if (entry != null)
					{
						var stream = entry.Open();
						var xDoc = XDocument.Load(stream);
						var targetNode = xDoc.Element("ModInstallerSaves").Elements("Save").Where(s => s.Attribute("Index").Value == saves[selected].Index.ToString()).Single();

						for (int i = 0; i < saves[selected].Files.Count; ++i)
						{
							string spath = profilePath + sharedFunctions.GetLauncherGameID(platformType) + "\\" + saves[selected].Files[i];
							// IDs[i] names the archive entry and Files[i] names the target file,
							// so this step relies on the lists being parallel.
							archive.Entries.Where(e => e.Name == saves[selected].IDs[i]).SingleOrDefault().ExtractToFile(spath, true);
							long time = long.Parse(saves[selected].Times[i]);
							File.SetCreationTime(spath, new DateTime(time));
							File.SetLastWriteTime(spath, new DateTime(time));
							File.SetLastAccessTime(spath, new DateTime(time));
						}

						archive.Dispose();

						// The applied save's name becomes the last-slot setting and is persisted
						// together with the path and platform.
						lastSave.Text = savesLastSlot = saves[selected].Name;
						Logging.Write("Applied savegame file " + saves[selected].Name);
						SavesSaveSettings();

						if (showDialog(Languages.GetString(44560), Languages.GetString(12032), Languages.GetString(39552),
							yesno: true, Languages.GetString(49607), showchoice: false, createExtraButton: true))
						{
							// If the user agrees, the game is started and the installer window
							// closes.
							RunTheGame();
							window.Close();
						}
					}
				}
				catch (Exception e)
				{
					// Any failure while reading or extracting is logged and reported. Files
					// already extracted before the failure stay in place.
					Logging.Write("Can't write saves!" + SharedFunctions.devNote + e.ToString());
					showDialog(Languages.GetString(55604), Languages.GetString(98014), Languages.GetString(52086), yesno: false, "", showchoice: false, createExtraButton: true);
					return;
				}
				
			}
		}

		/// <summary>
		/// Writes the path, last slot and platform into the settings file and does nothing when
		/// that file is absent. ProfileLocation and LastSelectedSaveSlot must exist in it, while
		/// PlatformType is written only if its element is present.
		/// </summary>
		public void SavesSaveSettings()
		{
			if (!File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt))
				return;

			var setXDoc = XDocument.Load(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt);
			XElement setXElem = setXDoc.Element("Settings");
			setXElem.Element("ProfileLocation").Value = profilePath;
			setXElem.Element("LastSelectedSaveSlot").Value = savesLastSlot;
			var platformTypeElement = setXElem.Element("PlatformType");
			if (platformTypeElement != null)
            {
				platformTypeElement.Value = platformType;
			}
			setXDoc.Save(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt);
		}
	}
}
