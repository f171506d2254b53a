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
		public bool PrepareFirstRunWindow(ItemsControl fric_langs, ItemsControl fric_settings, Label fi_settings_header, Grid mainControls, Grid firstRunControls)
		{
			DirectoryInfo d = new DirectoryInfo(SharedFunctions.BaseDir);
			FileInfo[] settingsFiles = d.GetFiles(sharedFunctions.FCSettingsFile + "_*.xml");

			if (!File.Exists(SharedFunctions.BaseDir + sharedFunctions.FCSettingsFile + settingsFileExt) || settingsFiles.Length > 0)
			{
				mainControls.Visibility = Visibility.Collapsed;
				firstRunControls.Visibility = Visibility.Visible;
				packageDescription.Visibility = Visibility.Collapsed;
				//1. Languages
				Dictionary<string, string> Langs = Languages.GetAllLanguages();
				List<ListButton> langs = new List<ListButton>();

				langs.Add(new ListButton
				{
					ButtonContent = "Select by system",
					ButtonID = "0",
					ButtonOtherData = "",
					ButtonState = LBState.Selected,
					ButtonStyle = Application.Current.FindResource("ListButton") as Style
				});
				int i = 1;
				foreach (KeyValuePair<string, string> lang in Langs)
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
					List<ListButton> fc_stt = new List<ListButton>();
					fc_stt.Add(new ListButton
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
						string psp = f.Name.Replace(sharedFunctions.FCSettingsFile + "_", "").Replace(settingsFileExt, "");
						fc_stt.Add(new ListButton
						{
							ButtonContent = f.Name,
							ButtonID = i.ToString(),
							ButtonOtherData = "_" + psp,
							ButtonState = LBState.Nothing,
							ButtonStyle = Application.Current.FindResource("ListButton") as Style
						});
						i++;
					}
					fric_settings.ItemsSource = fc_stt;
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

		public void PrepareFirstRunWindowSelect(int act, ItemsControl fric_ic, int selIndx)
		{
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
			LoadSettings();
		}

		public void PresetImportExport(bool state, string path = "")
		{
			if (state)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				saveFileDialog.Filter = "Mod Installer Preset|*.a3p";
				saveFileDialog.Title = window.Title;
				saveFileDialog.FileName = "My Preset";
				bool? saveFileDialogRes = saveFileDialog.ShowDialog();
				if (saveFileDialogRes == true)
				{
					XDocument xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
					XElement ex = new XElement("ModInstallerPreset");
					ex.Add(new XElement("GameType", ((int)sharedFunctions.CurrentGame)));
					XElement exp = new XElement("Packages");
					foreach (Package p in sharedFunctions.Packages)
					{
						if (p.Name == "--noname--" || !p.Include) { continue; }
						XElement exps = new XElement("Package");
						exps.Add(new XAttribute("FileName", p.Filename));
						if (p.OptionExist)
						{
							XElement op = new XElement("Options");
							foreach (PackageOption o in p.Options)
							{
								op.Add(new XElement("Option", o.OptionSelected.ToString(), new XAttribute("ID", o.OptionID)));
							}
							exps.Add(op);
						}
						exp.Add(exps);
					}
					ex.Add(exp);
					xml.Add(ex);
					xml.Save(saveFileDialog.FileName);
					_ = showDialog(Languages.GetString(90175), Languages.GetString(44820, new LangRepl { { "file", saveFileDialog.FileName } }), Languages.GetString(52086), false);
				}
			}
			else
			{
				if (!path.EndsWith(".a3p")) { return; }
				string notFoundPackages = "";
				XElement xml = XDocument.Load(path).Element("ModInstallerPreset");
				if (int.Parse(xml.Element("GameType").Value) != (int)sharedFunctions.CurrentGame)
				{
					_ = showDialog(Languages.GetString(90175), Languages.GetString(87301), Languages.GetString(52086), false);
				}
				else
				{
					if (showDialog(Languages.GetString(90175), Languages.GetString(94278), Languages.GetString(39552), true, Languages.GetString(49607)))
					{
						foreach (Package p in sharedFunctions.Packages)
						{
							p.Include = false;
							p.State = 0;
						}
						foreach (XElement ep in xml.Element("Packages").Elements("Package"))
						{
							string filename = ep.Attribute("FileName").Value;
							string selected = ep.Attribute("Selected")?.Value;
							if (selected != null && selected == "false") { continue; }
							Package pkg = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).SingleOrDefault();
							if (pkg == null) { notFoundPackages = notFoundPackages + (notFoundPackages != "" ? ", " : "") + filename; }
							if (pkg != null)
							{
								pkg.Include = true;
								pkg.State = 1;
								foreach (XElement option in ep.Elements("Options")?.Elements("Option"))
								{
									string OptionID = option.Attribute("ID").Value;
									foreach (PackageOption o in pkg.Options)
									{
										if (o.OptionID == OptionID)
										{
											o.OptionSelected = int.Parse(option.Value);
										}
									}
								}
							}
						}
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
			for (int i = 0; i < 100; i++)
			{
				Button ef = new Button
				{
					Style = Application.Current.FindResource("SelectButtonArrow") as Style,
					Cursor = Cursors.Hand,
					Tag = i.ToString()
				};
				ef.Click += (s, e) =>
				{
					OptionChangeSelected(2, Int32.Parse((s as Button).Tag as string));
				};

				Button es = new Button
				{
					Style = Application.Current.FindResource("SelectButtonArrow2") as Style,
					Cursor = Cursors.Hand,
					Tag = i.ToString()
				};
				es.Click += (s, e) =>
				{
					OptionChangeSelected(1, Int32.Parse((s as Button).Tag as string));
				};

				Rectangle er = new Rectangle
				{
					Style = Application.Current.FindResource("SelectButtonRect") as Style,
				};

				StackPanel ep = new StackPanel
				{
					Style = Application.Current.FindResource("SelectButtonStack") as Style,
					Name = "packageOptionPanel" + i.ToString()
				};
				ep.Children.Add(er);

				Grid eg = new Grid
				{
					Style = Application.Current.FindResource("SelectButtonControlsInner") as Style,
				};
				eg.Children.Add(ef);
				eg.Children.Add(ep);
				eg.Children.Add(es);

				Grid ec = new Grid
				{
					Style = Application.Current.FindResource("SelectButtonControls") as Style,
				};
				ec.Children.Add(eg);

				TextBlock ea = new TextBlock
				{
					Style = Application.Current.FindResource("SelectButtonName") as Style,
					Name = "packageOptionName" + i.ToString()
				};
				TextBlock eab = new TextBlock
				{
					Style = Application.Current.FindResource("SelectButtonText") as Style,
					Name = "packageOptionSelected" + i.ToString()
				};
				Grid eb = new Grid();
				eb.Children.Add(ea);
				eb.Children.Add(eab);
				eb.Children.Add(ec);
				int padding = 5;
				if (sharedFunctions.CurrentGame == GameType.ME1) { padding = 0; }
				ContentControl ecp = new ContentControl
				{
					Style = Application.Current.FindResource("SelectButtonOuter") as Style,
					Margin = new Thickness(0, padding, 0, 0),
					Name = "packageOption" + i.ToString(),
					Content = eb
				};
				_ = internalOptionsList.Children.Add(ecp);
				packageOptionUIs.Add(ecp, ep, ea, eab);
			}
		}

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
			string fatPath = sharedFunctions.FatPath.Replace(sharedFunctions.FCMainModifyFile + ".fat", "ModInstallerInstalled.bin");
			if (action == 2 || action == 4)
			{
				if (!File.Exists(fatPath))
				{
					_ = showDialog(Languages.GetString(58603), Languages.GetString(23402), Languages.GetString(52086), false);
					return;
				}
			}
			if (action == 0)
			{
				FileStream IPFS = new FileStream(fatPath, FileMode.CreateNew);
				IEnumerable<Package> SelectedPackages = sharedFunctions.Packages
					.Where(p => p.Name != "--noname--" && p.Include);
				_ = IPFS.WriteValueS32(SelectedPackages.Count());
				foreach (Package sp in SelectedPackages)
				{
					_ = IPFS.WriteStringZ(sp.Filename, Encoding.Default);
					_ = IPFS.WriteStringZ(sp.Name, Encoding.Default);
					_ = IPFS.WriteValueBoolean(sp.OptionExist);
					if (sp.OptionExist)
					{
						_ = IPFS.WriteValueS32(sp.Options.Count);
						foreach (PackageOption po in sp.Options)
						{
							_ = IPFS.WriteStringZ(po.OptionID, Encoding.Default);
							_ = IPFS.WriteValueS32(po.OptionSelected);
							_ = IPFS.WriteStringZ(po.OptionName, Encoding.Default);
							_ = IPFS.WriteStringZ(po.OptionNames[po.OptionSelected], Encoding.Default);
						}
					}
				}
				IPFS.Close();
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
					using FileStream IPFS = new FileStream(fatPath, FileMode.Open, FileAccess.Read);
					int count = IPFS.ReadValueS32();
					for (int i = 0; i < count; i++)
					{
						string filename = IPFS.ReadStringZ(Encoding.Default);
						string name = IPFS.ReadStringZ(Encoding.Default);
						bool packageInstalled = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).Any();
						string l = "<li>" + name;
						if (IPFS.ReadValueBoolean())
						{
							l = l + "<ul>";
							int optionCount = IPFS.ReadValueS32();
							for (int j = 0; j < optionCount; j++)
							{
								_ = IPFS.ReadStringZ(Encoding.Default);
								_ = IPFS.ReadValueS32();
								string optionName = IPFS.ReadStringZ(Encoding.Default);
								string optioner = IPFS.ReadStringZ(Encoding.Default);
								l = l + "<li>" + optionName + ": " + optioner + "</li>";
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
					IPFS.Close();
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

					string pkgSets = packageDescriptionCss.Replace("::main:color::", this.mainColor).Replace("::header:color::", this.headerColor).Replace("::text:color::", this.textColor);
					DescriptionAreaStyle(md, pkgSets);
				}
				catch (Exception e)
				{
					Logging.Write("Error when reading installed packages." + SharedFunctions.devNote + e.ToString());
				}
			}
			if (action == 3)
			{
				packageDescription.Text = null;
				this.installedPackagesOpened = false;
				mainControlsMain.Visibility = Visibility.Visible;
				mainControlsInstalledPkgs.Visibility = Visibility.Collapsed;
			}
			if (action == 4 && showDialog(Languages.GetString(58603), Languages.GetString(39502), Languages.GetString(39552), true, Languages.GetString(49607)))
			{
				var selection = sharedFunctions.Packages.Select(p => (p, p.Include, p.State, p.Options.Select(po => po.OptionSelected).ToList())).ToList();
				try
				{
					//Uncheck all options.
					foreach (Package p in sharedFunctions.Packages)
					{
						p.Include = false;
						p.State = 0;
					}
					using FileStream IPFS = new FileStream(fatPath, FileMode.Open, FileAccess.Read);
					int count = IPFS.ReadValueS32();
					for (int i = 0; i < count; i++)
					{
						string filename = IPFS.ReadStringZ(Encoding.Default);
						_ = IPFS.ReadStringZ(Encoding.Default);
						Package package = sharedFunctions.Packages.Where(p => p.Name != "--noname--" && p.Filename.ToLower() == filename.ToLower()).SingleOrDefault();
						if (package != null)
						{
							package.Include = true;
							package.State = 1;
						}
						if (IPFS.ReadValueBoolean())
						{
							int optionCount = IPFS.ReadValueS32();
							for (int j = 0; j < optionCount; j++)
							{
								string optionID = IPFS.ReadStringZ(Encoding.Default);
								int optionSelected = IPFS.ReadValueS32();
								_ = IPFS.ReadStringZ(Encoding.Default);
								_ = IPFS.ReadStringZ(Encoding.Default);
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
					IPFS.Close();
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
