/*
 * Drives the main window's first-run setup, preset import and export, the installed-packages
 * record, and selection of packages that dependencies ask for. PrepareFirstRunWindow either shows
 * the language and settings-profile pickers, whose clicks go through PrepareFirstRunWindowSelect,
 * or goes straight to PrepareFirstRunWindowContinue, which loads settings. Presets (.a3p XML) and
 * the installed record (binary) both store package file names with option choices. Restoring
 * either one clears Include and State on every package, reapplies the entries that match by
 * case-insensitive file name, and then calls VerifySelectedPackages, UpdateList and
 * ShowConflictingPackages in that order. GenerateOptionsList builds a fixed pool of option rows
 * that OptionChangeSelected addresses by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using Gibbed.IO;
using Microsoft.Win32;
using ModInstallerData;
using TheArtOfDev.HtmlRenderer.WPF;

namespace ModInstallerData2
{
	public partial class MainClass
	{
		/// <summary>
		/// Returns true when the first-run picker is shown and false when it is skipped. The picker
		/// appears when the main settings file is missing, or when any profile files named like
		/// &lt;settings&gt;_*.xml exist in the base directory.
		/// </summary>
		public bool PrepareFirstRunWindow(ItemsControl fric_langs, ItemsControl fric_settings, Label fi_settings_header, Grid mainControls, Grid firstRunControls)
		{
			DirectoryInfo d = new DirectoryInfo(SharedFunctions.BaseDir);
			// The pattern is built from the current FCSettingsFile, which
			// PrepareFirstRunWindowSelect later rebuilds from FCSettingsFileBase.
			FileInfo[] settingsFiles = d.GetFiles(sharedFunctions.FCSettingsFile + "_*.xml");

			if (!File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt) || settingsFiles.Length > 0)
			{
				mainControls.Visibility = Visibility.Collapsed;
				firstRunControls.Visibility = Visibility.Visible;
				packageDescription.Visibility = Visibility.Collapsed;
				//1. Languages
				Dictionary<string, string> languages = Languages.GetAllLanguages();
				List<ListButton> langs = new List<ListButton>();

				// Index 0 is preselected and has an empty ButtonOtherData, while each language
				// entry carries its dictionary key there.
				langs.Add(new ListButton
				{
					ButtonContent = "Select by system",
					ButtonID = "0",
					ButtonOtherData = "",
					ButtonState = LBState.Selected,
					ButtonStyle = Application.Current.FindResource("ListButton") as Style
				});
				// ButtonID follows list position: 0 for the system choice, then 1, 2, ... in the
				// dictionary's enumeration order.
				int i = 1;
				foreach (KeyValuePair<string, string> lang in languages)
				{
					langs.Add(new ListButton
					{
						ButtonContent = lang.Value,
						ButtonID = i.ToString(),
						ButtonOtherData = lang.Key,
						ButtonState = LBState.Nothing,
						ButtonStyle = Application.Current.FindResource("ListButton") as Style
					});
					i++;
				}
				fric_langs.ItemsSource = langs;
				if (settingsFiles.Length > 0)
				{
					List<ListButton> settingsButtons = new List<ListButton>();
					settingsButtons.Add(new ListButton
					{
						ButtonContent = "Default",
						ButtonID = "0",
						ButtonOtherData = "",
						ButtonState = LBState.Selected,
						ButtonStyle = Application.Current.FindResource("ListButton") as Style
					});
					i = 1;
					foreach (FileInfo f in settingsFiles)
					{
						// Example: if FCSettingsFile is "Settings" and settingsFileExt is ".xml",
						// the file "Settings_dark.xml" gives profile "dark" and ButtonOtherData
						// "_dark".
						string profileName = f.Name.Replace(sharedFunctions.FCSettingsFile + "_", "").Replace(settingsFileExt, "");
						settingsButtons.Add(new ListButton
						{
							ButtonContent = f.Name,
							ButtonID = i.ToString(),
							ButtonOtherData = "_" + profileName,
							ButtonState = LBState.Nothing,
							ButtonStyle = Application.Current.FindResource("ListButton") as Style
						});
						i++;
					}
					fric_settings.ItemsSource = settingsButtons;
				}
				else
				{
					fric_settings.Visibility = Visibility.Collapsed;
					fi_settings_header.Visibility = Visibility.Collapsed;
				}
				return true;
			}
			else
			{
				PrepareFirstRunWindowContinue(mainControls, firstRunControls);
				return false;
			}
		}

		/// <summary>
		/// act 0 stores the chosen language key. act 1 sets FCSettingsFile to FCSettingsFileBase
		/// plus the chosen suffix, so picking "Default" gives back the base name. Any other act
		/// only moves the highlight. selIndx must be a valid item index.
		/// </summary>
		public void PrepareFirstRunWindowSelect(int act, ItemsControl fric_ic, int selIndx)
		{
			// Every highlight is cleared first, so only the clicked item ends up selected.
			for (int i = 0; i < fric_ic.Items.Count; i++)
			{
				(fric_ic.Items[i] as ListButton).ButtonState = LBState.Nothing;
			}
			(fric_ic.Items[selIndx] as ListButton).ButtonState = LBState.Selected;
			string selected = (fric_ic.Items[selIndx] as ListButton).ButtonOtherData;
			if (act == 0)
			{
				this.currentLanguage = selected;
			}

			if (act == 1)
			{
				this.sharedFunctions.FCSettingsFile = this.sharedFunctions.FCSettingsFileBase + selected;
			}
		}

		public void PrepareFirstRunWindowContinue(Grid mainControls, Grid firstRunControls)
		{
			mainControls.Visibility = Visibility.Visible;
			firstRunControls.Visibility = Visibility.Collapsed;
			packageDescription.Visibility = Visibility.Visible;
			// LoadSettings runs last, so it sees any language or settings file chosen in the
			// picker.
			LoadSettings();
		}

		/// <summary>
		/// state true exports the current selection through a save dialog. state false imports the
		/// preset at path.
		/// </summary>
		public void PresetImportExport(bool state, string path = "")
		{
			if (state)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				saveFileDialog.Filter = "Mod Installer Preset|*.a3p";
				saveFileDialog.Title = window.Title;
				saveFileDialog.FileName = "My Preset";
				if (saveFileDialog.ShowDialog() == true)
				{
					XDocument xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
					XElement presetElement = new XElement("ModInstallerPreset");
					presetElement.Add(new XElement("GameType", ((int)sharedFunctions.CurrentGame)));
					XElement packagesElement = new XElement("Packages");
					foreach (Package p in sharedFunctions.Packages)
					{
						// Placeholder rows named "--noname--" and packages that are not included
						// are skipped, so the preset lists only selected real packages.
						if (p.Name == "--noname--" || !p.Include) { continue; }
						XElement packageElement = new XElement("Package");
						packageElement.Add(new XAttribute("FileName", p.Filename));
						if (p.OptionExist)
						{
							XElement optionsElement = new XElement("Options");
							foreach (PackageOption o in p.Options)
							{
								// Each option is stored as its selected index in text, with its ID
								// as an attribute. Import reads the index back with int.Parse.
								optionsElement.Add(new XElement("Option", o.OptionSelected.ToString(), new XAttribute("ID", o.OptionID)));
							}
							packageElement.Add(optionsElement);
						}
						packagesElement.Add(packageElement);
					}
					presetElement.Add(packagesElement);
					xml.Add(presetElement);
					xml.Save(saveFileDialog.FileName);
					_ = showDialog(Languages.GetString(90175), Languages.GetString(44820, new LangRepl { { "file", saveFileDialog.FileName } }), Languages.GetString(52086), false);
				}
			}
			else
			{
				// A path that does not end in ".a3p" (case-sensitive) is ignored without any
				// message.
				if (!path.EndsWith(".a3p")) { return; }
				string notFoundPackages = "";
				XElement xml = XDocument.Load(path).Element("ModInstallerPreset");
				// A preset made for another game type only shows a message and changes nothing.
				if (int.Parse(xml.Element("GameType").Value) != (int)sharedFunctions.CurrentGame)
				{
					_ = showDialog(Languages.GetString(90175), Languages.GetString(87301), Languages.GetString(52086), false);
				}
				else
				{
					// The current selection is cleared only after the user confirms.
					if (showDialog(Languages.GetString(90175), Languages.GetString(94278), Languages.GetString(39552), true, Languages.GetString(49607)))
					{
						foreach (Package p in sharedFunctions.Packages)
						{
							p.Include = false;
							p.State = 0;
						}
						foreach (XElement packageElement in xml.Element("Packages").Elements("Package"))
						{
							string filename = packageElement.Attribute("FileName").Value;
							string selected = packageElement.Attribute("Selected")?.Value;
							// An explicit Selected="false" attribute skips the entry, and a
							// missing attribute counts as selected. Export never writes this
							// attribute.
							if (selected != null && selected == "false") { continue; }
							// SingleOrDefault throws if two real packages share a file name when
							// case is ignored.
							Package pkg = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).SingleOrDefault();
							// Unmatched names are joined with ", ", for example "a.a3x, b.a3x",
							// and reported in one dialog at the end.
							if (pkg == null) { notFoundPackages = notFoundPackages + (notFoundPackages != "" ? ", " : "") + filename; }
							if (pkg != null)
							{
								pkg.Include = true;
								pkg.State = 1;
								foreach (XElement option in packageElement.Elements("Options")?.Elements("Option"))
								{
									string OptionID = option.Attribute("ID").Value;
									foreach (PackageOption o in pkg.Options)
									{
										if (o.OptionID == OptionID)
										{
											// Option IDs that the package does not have are
											// ignored.
											o.OptionSelected = int.Parse(option.Value);
										}
									}
								}
							}
						}
						// Verification runs before the list and conflict display are refreshed, so
						// both show the verified selection.
						sharedFunctions.VerifySelectedPackages();
						UpdateList();
						ShowConflictingPackages(true);
						if (notFoundPackages != "")
						{
							_ = showDialog(Languages.GetString(90175), Languages.GetString(44830, new LangRepl { { "list", notFoundPackages } }), Languages.GetString(52086), false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call flips the menu's visibility, and the button arrow shows which way the next
		/// click will move it.
		/// </summary>
		public void ExpandMenuToggle(Button expandButton, Grid ExpandMenu)
		{
			if (ExpandMenu.Visibility == Visibility.Visible)
			{
				expandButton.Content = "<";
				ExpandMenu.Visibility = Visibility.Collapsed;
			}
			else
			{
				expandButton.Content = ">";
				ExpandMenu.Visibility = Visibility.Visible;
			}
		}

		private void LoadVersionNumber(TextBlock versionText)
		{
			versionText.Text = "v" + versionL;
		}

		public void GenerateOptionsList(StackPanel internalOptionsList)
		{
			packageOptionUIs = new PackageOptionUI();
			// Creates 100 option rows up front. Tag holds the row index as text, which the click
			// handlers parse back. Previous sends 2 and next sends 1 to OptionChangeSelected.
			for (int i = 0; i < 100; i++)
			{
				Button previousButton = new Button
				{
					Style = Application.Current.FindResource("SelectButtonArrow") as Style,
					Cursor = Cursors.Hand,
					Tag = i.ToString()
				};
				previousButton.Click += (s, e) =>
				{
					OptionChangeSelected(2, Int32.Parse((s as Button).Tag as string));
				};

				Button nextButton = new Button
				{
					Style = Application.Current.FindResource("SelectButtonArrow2") as Style,
					Cursor = Cursors.Hand,
					Tag = i.ToString()
				};
				nextButton.Click += (s, e) =>
				{
					OptionChangeSelected(1, Int32.Parse((s as Button).Tag as string));
				};

				Rectangle valueRect = new Rectangle
				{
					Style = Application.Current.FindResource("SelectButtonRect") as Style,
				};

				// Element names carry the row index, for example packageOptionPanel7 for row 7.
				StackPanel valuesPanel = new StackPanel
				{
					Style = Application.Current.FindResource("SelectButtonStack") as Style,
					Name = "packageOptionPanel" + i.ToString()
				};
				valuesPanel.Children.Add(valueRect);

				Grid innerControls = new Grid
				{
					Style = Application.Current.FindResource("SelectButtonControlsInner") as Style,
				};
				innerControls.Children.Add(previousButton);
				innerControls.Children.Add(valuesPanel);
				innerControls.Children.Add(nextButton);

				Grid controls = new Grid
				{
					Style = Application.Current.FindResource("SelectButtonControls") as Style,
				};
				controls.Children.Add(innerControls);

				TextBlock nameText = new TextBlock
				{
					Style = Application.Current.FindResource("SelectButtonName") as Style,
					Name = "packageOptionName" + i.ToString()
				};
				TextBlock selectedText = new TextBlock
				{
					Style = Application.Current.FindResource("SelectButtonText") as Style,
					Name = "packageOptionSelected" + i.ToString()
				};
				Grid optionGrid = new Grid();
				optionGrid.Children.Add(nameText);
				optionGrid.Children.Add(selectedText);
				optionGrid.Children.Add(controls);
				int padding = 5;
				// ME1 rows get no top margin. Rows for every other game get 5.
				if (sharedFunctions.CurrentGame == GameType.ME1) { padding = 0; }
				ContentControl optionControl = new ContentControl
				{
					Style = Application.Current.FindResource("SelectButtonOuter") as Style,
					Margin = new Thickness(0, padding, 0, 0),
					Name = "packageOption" + i.ToString(),
					Content = optionGrid
				};
				_ = internalOptionsList.Children.Add(optionControl);
				// Rows are registered with packageOptionUIs in the same order they are created and
				// added to the panel.
				packageOptionUIs.Add(optionControl, valuesPanel, nameText, selectedText);
			}
		}

		/// <summary>
		/// Fills in display names for each package's dependencies from the package list and
		/// localized action words.
		/// </summary>
		public void BuildPackagesDependencies()
		{
			foreach (Package p in sharedFunctions.Packages)
			{
				if (p.Dependencies != null)
				{
					foreach (PackageDependency dep in p.Dependencies)
					{
						string action = "";
						if (dep.Action == PackageDependency.DepAction.Selective)
						{
							action = Languages.GetString(80125);
						}
						if (dep.Action == PackageDependency.DepAction.Required)
						{
							action = Languages.GetString(98201);
						}
						// Only a dependency without a Name gets one built. The names of its listed
						// packages are joined by the bold action word, for example "A
						// [b]<action>[/b] B". A file with no matching real package adds no name,
						// but the separator is still added.
						if (dep.Name == null)
						{
							string DepPackagesName = "";
							foreach (string depPkgFile in dep.Packages)
							{
								string DepPackageName = sharedFunctions.Packages.Where(p => p.Filename == depPkgFile && p.Name != "--noname--").FirstOrDefault()?.Name;
								DepPackagesName = DepPackagesName + (DepPackagesName == "" ? "" : " [b]" + action + "[/b] ") + DepPackageName;
							}
							dep.Name = DepPackagesName;
						}
						// Conflict dependencies get a bold localized prefix on whatever name they
						// now have, whether it was given or built above.
						if (dep.Action == PackageDependency.DepAction.Conflict)
						{
							dep.Name = "[b]" + Languages.GetString(32015) + ":[/b] " + dep.Name;
						}
					}
				}
			}
		}

		//Installed Packages function
		public void InstalledPackagesOps(int action, Grid mainControlsMain = null, Grid mainControlsInstalledPkgs = null)
		{
			// The record sits beside the main .fat file. The path is the FatPath with that file's
			// name replaced by ModInstallerInstalled.bin.
			string recordPath = sharedFunctions.FatPath.Replace(sharedFunctions.FCMainModifyFile + ".fat", "ModInstallerInstalled.bin");
			// action 0 writes the record, 1 passes to SharedFunctions, 2 opens the installed view,
			// 3 closes it, and 4 restores the selection from the record. Actions 2 and 4 show a
			// message and stop when no record exists.
			if (action == 2 || action == 4)
			{
				if (!File.Exists(recordPath))
				{
					_ = showDialog(Languages.GetString(58603), Languages.GetString(23402), Languages.GetString(52086), false);
					return;
				}
			}
			if (action == 0)
			{
				// FileMode.CreateNew throws if a record already exists.
				FileStream recordStream = new FileStream(recordPath, FileMode.CreateNew);
				IEnumerable<Package> SelectedPackages = sharedFunctions.Packages
					.Where(p => p.Name != "--noname--" && p.Include);
				// Record layout: an Int32 count, then for each package its file name and name as
				// zero-terminated strings in Encoding.Default and a boolean for options. When that
				// boolean is true, an Int32 option count follows, then for each option its ID,
				// selected index, option name and selected display name. Actions 2 and 4 read
				// fields in this same order.
				_ = recordStream.WriteValueS32(SelectedPackages.Count());
				foreach (Package sp in SelectedPackages)
				{
					_ = recordStream.WriteStringZ(sp.Filename, Encoding.Default);
					_ = recordStream.WriteStringZ(sp.Name, Encoding.Default);
					_ = recordStream.WriteValueBoolean(sp.OptionExist);
					if (sp.OptionExist)
					{
						_ = recordStream.WriteValueS32(sp.Options.Count);
						foreach (PackageOption po in sp.Options)
						{
							_ = recordStream.WriteStringZ(po.OptionID, Encoding.Default);
							_ = recordStream.WriteValueS32(po.OptionSelected);
							_ = recordStream.WriteStringZ(po.OptionName, Encoding.Default);
							// The chosen value's display text is stored, so the installed view can
							// show it without the package loaded.
							_ = recordStream.WriteStringZ(po.OptionNames[po.OptionSelected], Encoding.Default);
						}
					}
				}
				recordStream.Close();
			}
			if (action == 1)
			{
				sharedFunctions.InstalledPackagesOps();
			}
			if (action == 2)
			{

				try
				{
					installedPackagesOpened = true;
					mainControlsMain.Visibility = Visibility.Collapsed;
					mainControlsInstalledPkgs.Visibility = Visibility.Visible;

					string li = "";
					string li_na = "";
					using FileStream recordStream = new FileStream(recordPath, FileMode.Open, FileAccess.Read);
					int count = recordStream.ReadValueS32();
					for (int i = 0; i < count; i++)
					{
						string filename = recordStream.ReadStringZ(Encoding.Default);
						string name = recordStream.ReadStringZ(Encoding.Default);
						// Entries whose file name matches a loaded real package go under the
						// installed heading. The rest go under the missing heading.
						bool packageInstalled = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).Any();
						string l = "<li>" + name;
						if (recordStream.ReadValueBoolean())
						{
							l = l + "<ul>";
							int optionCount = recordStream.ReadValueS32();
							for (int j = 0; j < optionCount; j++)
							{
								// The ID and index are read only to move past them, because this
								// view shows just the names.
								_ = recordStream.ReadStringZ(Encoding.Default);
								_ = recordStream.ReadValueS32();
								string optionName = recordStream.ReadStringZ(Encoding.Default);
								string optionValue = recordStream.ReadStringZ(Encoding.Default);
								l = l + "<li>" + optionName + ": " + optionValue + "</li>";
							}
							l = l + "</ul>";
						}
						l = l + "</li>";
						if (packageInstalled)
						{
							li = li + l;
						}
						else
						{
							li_na = li_na + l;
						}
					}
					recordStream.Close();
					// An empty missing list is shown as a single localized item, so that section
					// is never blank.
					if (li_na == "") { li_na = "<li>" + Languages.GetString(59701) + "</li>"; }
					string md = "";
					//Main Title
					md += "<div style=\"margin-bottom:10px\"><span class=\"header-text\" style=\"font-size:22px;font-weight:bold\">" + Languages.GetString(97012) + "</span></div>";
					//Note about functions.
					md += "<p>" + Languages.GetString(39102) + "</p>";
					md += "<p>" + Languages.GetString(30012) + "</p>";
					//Missing packages.
					md += "<div><span style=\"font-size:20px;color:" + mainColor + "; font-weight:bold\">" + Languages.GetString(45920) + "</span></div>";
					md += "<ul>" + li_na + "</ul><br>";
					//Installed packages.
					md += "<div><span style=\"font-size:20px;color:" + mainColor + ";font-weight:bold\">" + Languages.GetString(86012) + "</span></div>";
					md += "<ul>" + li + "</ul><br>";

					// The theme colours are substituted into the description CSS before the HTML
					// is rendered.
					string pkgSets = packageDescriptionCss.Replace("::main:color::", this.mainColor).Replace("::header:color::", this.headerColor).Replace("::text:color::", this.textColor);
					DescriptionAreaStyle(md, pkgSets);
				}
				catch (Exception e)
				{
					// Errors are only logged, and the installed view stays open.
					Logging.Write("Error when reading installed packages." + SharedFunctions.devNote + e.ToString());
				}
			}
			if (action == 3)
			{
				// Reverses action 2 and clears the rendered description.
				packageDescription.Text = null;
				this.installedPackagesOpened = false;
				mainControlsMain.Visibility = Visibility.Visible;
				mainControlsInstalledPkgs.Visibility = Visibility.Collapsed;
			}
			if (action == 4 && showDialog(Languages.GetString(58603), Languages.GetString(39502), Languages.GetString(39552), true, Languages.GetString(49607)))
			{
				// Each package's Include, State and option indices are saved before anything
				// changes, so the catch block can put them back if reading fails partway.
				var selection = sharedFunctions.Packages.Select(p => (p, p.Include, p.State, p.Options.Select(po => po.OptionSelected).ToList())).ToList();
				try
				{
					//Uncheck all options.
					foreach (Package p in sharedFunctions.Packages)
					{
						p.Include = false;
						p.State = 0;
					}
					using FileStream recordStream = new FileStream(recordPath, FileMode.Open, FileAccess.Read);
					int count = recordStream.ReadValueS32();
					for (int i = 0; i < count; i++)
					{
						string filename = recordStream.ReadStringZ(Encoding.Default);
						_ = recordStream.ReadStringZ(Encoding.Default);
						// An entry with no matching package still has its option fields read
						// below, which keeps the stream aligned with the next entry.
						Package package = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).SingleOrDefault();
						if (package != null)
						{
							package.Include = true;
							package.State = 1;
						}
						if (recordStream.ReadValueBoolean())
						{
							int optionCount = recordStream.ReadValueS32();
							for (int j = 0; j < optionCount; j++)
							{
								string optionID = recordStream.ReadStringZ(Encoding.Default);
								int optionSelected = recordStream.ReadValueS32();
								_ = recordStream.ReadStringZ(Encoding.Default);
								_ = recordStream.ReadStringZ(Encoding.Default);
								if (package != null)
								{
									foreach (PackageOption po in package.Options)
									{
										if (po.OptionID == optionID)
										{
											po.OptionSelected = optionSelected;
										}
									}
								}
							}
						}
					}
					recordStream.Close();
					sharedFunctions.VerifySelectedPackages();
					UpdateList();
					ShowConflictingPackages(true);
				}
				catch (Exception e)
				{
					Logging.Write("Error when reading installed packages." + SharedFunctions.devNote + e.ToString());
					foreach (var (p, include, state, options) in selection)
					{
						p.Include = include;
						p.State = state;
						for (int k = 0; k < options.Count; k++) { p.Options[k].OptionSelected = options[k]; }
					}
					showDialog(Languages.GetString(58603), Languages.GetString(58604), Languages.GetString(52086));
				}
			}
		}
		/// <summary>
		/// data must contain a ';', and the part after the first ';' lists groups separated by ','
		/// with alternatives inside a group separated by '*'. Example: "x;a.a3x*b.a3x,c.a3x". When
		/// no package of a group is included, the group's first matching package in list order is
		/// selected. Groups with no matching package are skipped.
		/// </summary>
		private void SelectDependencyPackages(string data)
		{
			if (showDialog(Languages.GetString(77921), Languages.GetString(60188), Languages.GetString(39552), true, Languages.GetString(49607)))
			{
				string[] packages = data.Split(';')[1].Split(',');
				foreach (string pkgs in packages)
				{
					string[] pkgsList = pkgs.ToLower().Split('*');
					IEnumerable<Package> pkgsSelected = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && pkgsList.Contains(p.Filename.ToLower()));
					if (pkgsSelected.Any())
					{
						bool found = false;
						foreach (Package p in pkgsSelected)
						{
							if (p.Include) { found = true; }
						}
						if (!found)
						{
							// The first alternative by package list order is picked, not by the
							// order written in data.
							Package pk = pkgsSelected.FirstOrDefault();
							pk.Include = true;
							pk.State = 1;
						}
					}
				}
				sharedFunctions.VerifySelectedPackages();
				UpdateList();
				ShowConflictingPackages(true);
			}
		}
	}
}
