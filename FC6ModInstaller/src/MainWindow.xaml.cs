/*
 * Code-behind for the main WPF window that connects its XAML controls to a single MainClass
 * instance, which does the actual work for the FC6 game type. Window_Loaded builds that instance
 * and hands it the controls plus three dialog callbacks. It then either shows the first-run panel
 * or goes straight to PostInit, which sets the localized captions. Nearly every handler forwards
 * to mainClass. The window itself keeps only the wiki and saves flags and the hovered save id,
 * which decide what keyboard shortcuts and the saves buttons act on. Closing is intercepted once
 * to play a fade-out storyboard, and headerPictureViewerBg doubles as a dimming overlay while
 * dialogs or drags are active.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using ModInstallerData2;
using System.Windows.Ink;
using TheArtOfDev.HtmlRenderer.WPF;
using ModInstallerData;

namespace FC6ModInstaller
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Id of the save entry last hovered in the saves list, or -1 before any hover;
        /// sButton_MouseEnter sets it, and the delete and use handlers act on it rather than on the
        /// button that was clicked.
        /// </summary>
        private long savesSelected = -1;

        /// <summary>
        /// Stays null until Window_Loaded has built it, so handlers that can fire earlier
        /// (ShowDialog, SizeChanged) check for null first.
        /// </summary>
        private MainClass? mainClass;
        /// <summary>
        /// False until CloseWindow runs; while false, MainWindow_Closing cancels every close
        /// request and restarts the fade-out.
        /// </summary>
        private bool closeStoryBoardCompleted = false;
        /// <summary>
        /// Set by the wiki open/close handlers; Window_KeyDown reads it to pick which buttons a key
        /// may press, and Escape closes the wiki first.
        /// </summary>
        private bool wiki;
        /// <summary>
        /// Set by the saves open/close handlers; enables Delete and A in Window_KeyDown, and Escape
        /// closes the saves panel when the wiki is not open.
        /// </summary>
        private bool saves;

        /// <summary>
        /// Modal message dialog passed to MainClass as a callback; the overlay is shown for the
        /// dialog's lifetime and the result is true only when the dialog closes with DialogResult
        /// true.
        /// </summary>
        private bool ShowDialog(string DialogHeader, string DialogDescription, string DialogOK, bool DialogNOKShow = false, string DialogNOK = "", bool DialogInput = false, bool DialogOKShow = true, bool DialogLoadingVisible = false)
        {
            // mainClass is assigned only after the MainClass constructor returns, so a call made
            // during construction would otherwise find it null.
            if (mainClass != null)
                mainClass.Flash();

            headerPictureViewerBg.Visibility = Visibility.Visible;
            bool? dialog = new InfoDialog
            {
                Owner = Window.GetWindow(this),
                DialogHeader = DialogHeader,
                DialogButtonOK = DialogOK,
                DialogButtonNOK = DialogNOK,
                DialogButtonOKVisible = DialogOKShow ? Visibility.Visible : Visibility.Hidden,
                DialogButtonNOKVisible = DialogNOKShow ? Visibility.Visible : Visibility.Hidden,
                DialogInputVisible = DialogInput ? Visibility.Visible : Visibility.Hidden,
                DialogLoadingVisible = DialogLoadingVisible,
                DialogDesc = DialogDescription
            }.ShowDialog();
            // A null result (dialog closed without setting DialogResult) counts as false, just
            // like an explicit cancel.
            bool result = dialog == true;

            headerPictureViewerBg.Visibility = Visibility.Hidden;
            return result;
        }
        /// <summary>
        /// Same flow as ShowDialog, but both buttons and the text field are always visible, and the
        /// typed text is returned through inputText.
        /// </summary>
        private bool ShowInputDialog(string DialogHeader, string DialogDescription, string DialogOK, string DialogNOK, out string inputText)
        {
            mainClass.Flash();
            headerPictureViewerBg.Visibility = Visibility.Visible;

            var inputDialog = new InfoDialog
            {
                Owner = Window.GetWindow(this),
                DialogHeader = DialogHeader,
                DialogButtonOK = DialogOK,
                DialogButtonNOK = DialogNOK,
                DialogButtonOKVisible = Visibility.Visible,
                DialogButtonNOKVisible = Visibility.Visible,
                DialogInputVisible = Visibility.Visible,
                DialogLoadingVisible = false,
                DialogDesc = DialogDescription,
            };
            bool? dialog = inputDialog.ShowDialog();
            bool result = dialog == true;

            // Read after the dialog has closed and regardless of which button was pressed, so
            // callers must check the return value before trusting the text.
            inputText = inputDialog.DialogInput;

            headerPictureViewerBg.Visibility = Visibility.Hidden;
            return result;
        }
        /// <summary>
        /// Shows a non-modal loading dialog and returns it, so the caller decides when to close it;
        /// unlike the other dialog helpers it leaves the overlay alone.
        /// </summary>
        private InfoDialog ShowDialogLoading(string DialogHeader, string DialogDescription, string DialogCancelBtn = "", string DialogCancelHeader = "", string DialogCancelText = "")
        {
            // Static flag that stays true for as long as a loading dialog is open; the Closing
            // handler below resets it.
            MainClass.loadingDialog = true;

            var loadingDialog = new InfoDialog
            {
                Owner = Window.GetWindow(this),
                DialogHeader = DialogHeader,
                DialogButtonOK = "",
                DialogButtonNOK = "",
                DialogButtonOKVisible = Visibility.Hidden,
                DialogButtonNOKVisible = Visibility.Hidden,
                DialogInputVisible = Visibility.Hidden,
                DialogLoadingVisible = true,
                DialogDesc = DialogDescription,
                DialogCancelHeader = DialogCancelHeader,
                DialogCancelText = DialogCancelText,
                DialogCancelBtn = DialogCancelBtn,
            };
            loadingDialog.Show();
            // Show returns immediately on the UI thread, so subscribing afterwards still catches
            // the dialog's closing.
            loadingDialog.Closing += (object sender, System.ComponentModel.CancelEventArgs e) =>
            {
                MainClass.loadingDialog = false;
            };

            return loadingDialog;
        }

        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The first close request is cancelled and starts the fade-out. Once CloseWindow sets
        /// closeStoryBoardCompleted, the Close it calls passes through.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (closeStoryBoardCompleted == false)
            {
                // mainClass.CloseWindow is skipped while the first-run panel is still showing.
                if (firstRunControls.Visibility != Visibility.Visible)
                    mainClass.CloseWindow();

                (FindResource("fadeout") as System.Windows.Media.Animation.Storyboard).Begin();
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Runs after the XAML controls exist, so they can be handed to MainClass along with the
        /// three dialog helpers as callbacks.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mainClass = new MainClass(GameType.FC6, ic, this,
                    packageDescription, headerPictureViewerBg, headerPictureViewer, packageOptionScrollView, packageOptionHeader, SavesButton, button_conflicting, button_pack, UpdateButton,
                    langEntryHeader, versionText, null,
                    ShowDialog, ShowInputDialog, ShowDialogLoading
                );

            mainClass.GenerateOptionsList(internalOptionsList);
            // When PrepareFirstRunWindow returns false, PostInit runs now; otherwise it waits
            // until Button_fi_continue_Click after the first-run choices.
            if (mainClass.PrepareFirstRunWindow(fric_langs, fric_settings, fi_settings_header, mainControls, firstRunControls) == false)
                PostInit();
        }
        /// <summary>
        /// Fills captions and placeholder tags through Languages.GetString with numeric ids.
        /// Because it runs only after first-run handling, the lookups happen after any language
        /// selection made there.
        /// </summary>
        private void PostInit()
        {
            search_input.Tag = Languages.GetString(48670);
            packageOptionHeader.Content = Languages.GetString(90924).ToUpper();
            button_run.Content = Languages.GetString(12577);
            button_clear.Content = Languages.GetString(90202);
            button_restore.Content = Languages.GetString(51365);
            button_pack.Content = Languages.GetString(53162);
            langEntryHeader.Text = Languages.GetString(70328).ToUpper();
            button_conflicting.Content = Languages.GetString(48922);
            langEntryProfile.Content = Languages.GetString(96523).ToUpper();
            profilePath.Tag = Languages.GetString(22450);
            langEntryLastSave.Content = Languages.GetString(42304).ToUpper();
            button_run2.Content = Languages.GetString(12577);
            button_sadd.Content = Languages.GetString(15523);
            button_sdel.Content = Languages.GetString(45572);
            button_ip_apply.Content = Languages.GetString(86740);

            mainClass.InitWindow(wic);
            mainClass.EasterEggSnow(snow);
        }
        /// <summary>
        /// DragMove is called only for the left button, since it requires the left button to be
        /// down.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }
        /// <summary>
        /// Sets the flag before calling Close so that MainWindow_Closing lets this close through
        /// instead of restarting the fade-out.
        /// </summary>
        private void CloseWindow(object? sender, EventArgs e)
        {
            closeStoryBoardCompleted = true;
            Close();
        }
        /// <summary>
        /// Goes through MainWindow_Closing, so the fade-out plays before the window actually
        /// closes.
        /// </summary>
        private void Button_exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void Button_run_Click(object sender, RoutedEventArgs e)
        {
            mainClass.RunTheGame();
        }
        /// <summary>
        /// Keyboard shortcuts press on-screen buttons by raising ButtonBase.ClickEvent, so each
        /// button's own Click handler runs exactly as if it had been clicked.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ignored while typing in the search box, so letters such as W or C go into the text
            // instead of triggering buttons.
            if (search_input.IsFocused)
                return;

            // The overlay is visible while a modal dialog, the picture viewer or a drag is active,
            // and shortcuts are suppressed during all of these.
            if (headerPictureViewerBg.Visibility == Visibility.Visible)
                return;

            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    // Escape closes the innermost open view: the wiki first, then saves, then the
                    // installed-packages panel, and otherwise presses the main close button, which
                    // leads to the fade-out.
                    if (wiki)
                        button_wclose.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    else if (saves)
                        closeButton2.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    else if (mainControlsInstalledPkgs.Visibility == Visibility.Visible)
                        button_ipclose.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    else
                        closeButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.Delete:
                    if (saves)
                        button_sdel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.W:
                    if (wiki == false && saves == false && mainControlsInstalledPkgs.Visibility != Visibility.Visible)
                        button_pack.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                // F raises button_run outside the wiki, first-run and installed views. On the
                // first-run panel it continues setup instead, and on the installed panel it raises
                // button_ip_apply.
                case System.Windows.Input.Key.F:
                    if (wiki == false && firstRunControls.Visibility != Visibility.Visible && mainControlsInstalledPkgs.Visibility != Visibility.Visible)
                        button_run.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    else if (firstRunControls.Visibility == Visibility.Visible)
                        button_fi_continue.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    else if (mainControlsInstalledPkgs.Visibility == Visibility.Visible)
                        button_ip_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.C:
                    if (wiki == false && saves == false && mainControlsInstalledPkgs.Visibility != Visibility.Visible)
                        button_clear.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.P:
                    if (wiki == false && saves == false && mainControlsInstalledPkgs.Visibility != Visibility.Visible)
                        button_restore.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.A:
                    if (saves)
                        button_sadd.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                case System.Windows.Input.Key.T:
                    // T acts only while the conflicting-packages button is visible, so the
                    // shortcut cannot open something the UI is hiding.
                    if (button_conflicting.Visibility == Visibility.Visible)
                        button_conflicting.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Package buttons carry their package index as a string Tag. Buttons whose Tag does not
        /// parse as an int, such as category buttons, are ignored.
        /// </summary>
        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Button button = (sender as Button);

            if (int.TryParse(button.Tag as string, out int packageId) == false)
                return;

            button.Focus();
            // The parsed Tag is used directly as the index into sharedFunctions.Packages.
            mainClass.ParseDescription(mainClass.sharedFunctions.Packages[packageId]);
        }
        /// <summary>
        /// Tags have two forms. For example, "category-3" goes to ListItemCategory(3), while "17"
        /// goes to ListItemSelect(17); any other tag is ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string localTag = (string)(sender as Button).Tag;

            if (localTag.StartsWith("category-"))
            {
                // int.Parse throws if the text after the prefix is not a number.
                mainClass.ListItemCategory(int.Parse(localTag.Replace("category-", "")));
                return;
            }
            if (int.TryParse(localTag, out int packageId) == false)
                return;

            mainClass.ListItemSelect(packageId);
        }
        private void Button_pack_Click(object sender, RoutedEventArgs e)
        {
            mainClass.Pack();
        }
        /// <summary>
        /// Settings are reloaded before the package list is rebuilt with LoadPackages(true).
        /// </summary>
        private void Button_clear_Click(object sender, RoutedEventArgs e)
        {
            mainClass.LoadSettings();
            mainClass.LoadPackages(true);
        }
        private void Button_restore_Click(object sender, RoutedEventArgs e)
        {
            mainClass.RestorePatchFiles();
        }

        private void Search_input_TextChanged(object sender, TextChangedEventArgs e)
        {
            mainClass.SearchPackages(search_input);
        }

        /// <summary>
        /// Hovering focuses the field and shows the help text registered under "search_field".
        /// </summary>
        private void Search_input_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as TextBox).Focus();
            mainClass.UIHelpDescriptions("search_field");
        }
        private void Button_editor_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var button = sender as Button;
            button.Focus();

            // The button's Tag is used as the key for the help text it shows.
            mainClass.UIHelpDescriptions(button.Tag.ToString());
        }
        private void Button_editor_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The empty key is passed when the pointer leaves.
            mainClass.UIHelpDescriptions("");
        }
        private void HeaderPictureViewerBg_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mainClass.ShowHeaderPictureViewer(false, null);
        }

        /// <summary>
        /// File drops are turned off while the wiki is open and turned back on when it closes.
        /// </summary>
        private void WikiButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.WikiToggle(true, mainControls, wikiControls);
            wiki = true;
            mainGrid.AllowDrop = false;
        }
        private void Button_wclose_Click(object sender, RoutedEventArgs e)
        {
            mainClass.WikiToggle(false, mainControls, wikiControls);
            wiki = false;
            mainGrid.AllowDrop = true;
        }
        private void wButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var button = sender as Button;
            button.Focus();

            mainClass.WikiParseDescription(button);
        }

        /// <summary>
        /// Hides the prompt and overlay that Grid_DragEnter showed, then passes the drop event to
        /// MainClass.
        /// </summary>
        private void main_Drop(object sender, System.Windows.DragEventArgs e)
        {
            packageInstallText.Visibility = Visibility.Hidden;
            headerPictureViewerBg.Visibility = Visibility.Hidden;
            mainClass.DragDropInstallFile(e);
        }

        private void Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // The prompt text is computed by MainClass from the dragged data before it is shown.
            packageInstallText.Text = mainClass.DragDropInstallFileText(e);
            packageInstallText.Visibility = Visibility.Visible;
            headerPictureViewerBg.Visibility = Visibility.Visible;
        }

        private void Grid_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            packageInstallText.Visibility = Visibility.Hidden;
            headerPictureViewerBg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// SizeChanged can fire before Window_Loaded has created mainClass.
        /// </summary>
        private void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mainClass != null)
                mainClass.ResizeWindow();
        }
        /// <summary>
        /// Opening saves passes the list, last-save and profile controls, and drops are disabled
        /// while the panel is open.
        /// </summary>
        private void SavesButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.SavesToggle(true, mainControls, savesControls, savesList, lastSave, profilePath);
            saves = true;
            mainGrid.AllowDrop = false;
        }
        /// <summary>
        /// Hovering a save entry both shows its description and makes it the current selection. A
        /// Tag that does not parse as a long leaves the previous selection in place.
        /// </summary>
        private void sButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var button = sender as Button;
            button.Focus();

            if (long.TryParse(button.Tag as string, out long savesId) == false)
                return;

            mainClass.SavesParseDescription(savesId);
            savesSelected = savesId;
        }
        private void ProfilePath_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Button).Focus();

            mainClass.UIHelpDescriptions("profile_path");
        }
        private void ProfilePath_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            mainClass.UIHelpDescriptions("");
        }
        private void ProfilePath_Click(object sender, RoutedEventArgs e)
        {
            mainClass.SelectProfilePath(profilePath);
        }

        private void Button_sdel_Click(object sender, RoutedEventArgs e)
        {
            // Acts on savesSelected, which is -1 if no entry has been hovered yet.
            mainClass.SavesDelete(savesSelected, savesList);
        }
        private void Button_sadd_Click(object sender, RoutedEventArgs e)
        {
            mainClass.SavesAddCurrent(savesList);
        }
        /// <summary>
        /// Uses the hovered id in savesSelected, not the Tag of the clicked button.
        /// </summary>
        private void sButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.SavesUse(savesSelected, lastSave);
        }

        /// <summary>
        /// When MainClass reports OnlySaves, leaving the saves panel closes the whole window,
        /// through the fade-out, instead of returning to the main view.
        /// </summary>
        private void Button_sexit_Click(object sender, RoutedEventArgs e)
        {
            if (mainClass.OnlySaves)
            {
                Close();
                return;
            }

            // Closing the panel passes null for the list, last-save and profile controls and turns
            // drops back on.
            mainClass.SavesToggle(false, mainControls, savesControls, null, null, null);
            saves = false;
            mainGrid.AllowDrop = true;
        }

        private void button_conflicting_Click(object sender, RoutedEventArgs e)
        {
            mainClass.ShowConflictingPackages(false);
        }

        private void PatchButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes an empty completion callback and forces the selection with forceSelect.
            mainClass.SelectPatchFile(() =>
            {
            }, forceSelect: true);
        }

        private void fric_langs_Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as Button).Focus();
        }

        /// <summary>
        /// After the first-run choices are confirmed, PostInit runs here because Window_Loaded
        /// skipped it.
        /// </summary>
        private void Button_fi_continue_Click(object sender, RoutedEventArgs e)
        {
            mainClass.PrepareFirstRunWindowContinue(mainControls, firstRunControls);
            PostInit();
        }

        private void Button_fric_langs_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds an int; buttons with a non-numeric Tag do nothing.
            if (int.TryParse((string)(sender as Button).Tag, out int number) == false)
                return;

            // The first argument picks the group: 0 for the language buttons here, 1 for the
            // settings buttons in the next handler.
            mainClass.PrepareFirstRunWindowSelect(0, fric_langs, number);
        }

        private void Button_fric_settings_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse((string)(sender as Button).Tag, out int number) == false)
                return;

            mainClass.PrepareFirstRunWindowSelect(1, fric_settings, number);
        }

        private void UpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.Updater(false, UpdateButton);
        }

        private void expandButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.ExpandMenuToggle(expandButton, ExpandMenu);
        }

        private void PresetButton_Click(object sender, RoutedEventArgs e)
        {
            mainClass.PresetImportExport(true);
        }

        private void InstalledButton_Click(object sender, RoutedEventArgs e)
        {
            // Escape and F on this panel reach operation codes 3 and 4 through button_ipclose and
            // button_ip_apply.
            mainClass.InstalledPackagesOps(2, mainControlsMain, mainControlsInstalledPkgs);
        }

        private void button_ipclose_Click(object sender, RoutedEventArgs e)
        {
            mainClass.InstalledPackagesOps(3, mainControlsMain, mainControlsInstalledPkgs);
        }

        private void button_ip_apply_Click(object sender, RoutedEventArgs e)
        {
            mainClass.InstalledPackagesOps(4);
        }
    }
}
