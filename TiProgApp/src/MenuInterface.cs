/*
 * Builds and runs the main form's menu strip with File, View, Settings and Help drop-downs,
 * handing each command to MainFormInterface or to static Program state. Statically created items
 * pass through CreateMenuItem, which stores a MenuCommandTag in the item's Tag and registers the
 * item in a key-to-item dictionary; handlers later look items up by key and branch on the tag's
 * key. Enabled and checked states are not tracked continuously but recomputed in DropDownOpening
 * handlers just before a menu shows. Texts come from Resources and are reapplied whenever
 * Program.UpdateLanguage fires. Recent projects and COM ports are rebuilt on each opening, and COM
 * items are tracked in a list so that closing can remove them again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;

namespace TiProgApp
{
    /// <summary>
    /// Класс инкапсулирует основное меню.
    /// </summary>
    public class MenuInterface
    {
        /// <summary>
        /// Ключи, описывающие меню и команды меню.
        /// </summary>
        private enum MenuCommandKey
        {
            /// <summary>
            /// Each value tags one menu item, and most are also dictionary keys.
            /// SettingsCOMPortName and SettingsCOMPortNotFound only appear in tags of items built
            /// on the fly in COMPorts_DropDownOpening. FileRecentProjects is shared by the parent
            /// item and its generated children.
            /// </summary>
            File,
            FileLoad,
            FileSave,
            FileSaveAs,
            FileRecentProjects,
            FileExit,

            View,
            ViewLanguage,
            ViewLanguageEnglish,
            ViewLanguageRussian,

            Settings,
            SettingsCOMPort,
            /// <summary>
            /// Its text is not set by UpdateSettingsTexts. COMPort_Update switches it between the
            /// online and offline wording each time the COM port menu opens.
            /// </summary>
            SettingsCOMPortOnOffLine,
            SettingsCOMPortName,
            SettingsCOMPortNotFound,
            SettingsSkipInvalidBlocks,
            SettingsVerifyBlocks,

            Help,
            HelpAbout,
            HelpUpdate,
        };

        /// <summary>
        /// Класс, который ассоциирует ключ с данными.
        /// </summary>
        private class MenuCommandTag
        {
            /// <summary>
            /// Both fields are set only in the constructor. Value is null for items from
            /// CreateMenuItem, holds the full project file name for recent-project items and holds
            /// a port name string for COM port items; handlers cast it to string.
            /// </summary>
            private MenuCommandKey _key;
            private object _value;

            /// <summary>
            /// Ключ команды меню.
            /// </summary>
            public MenuCommandKey Key
            {
                get { return _key; }
            }

            /// <summary>
            /// Данные, которые отображаются под ключом.
            /// </summary>
            public object Value
            {
                get { return _value; }
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            public MenuCommandTag(MenuCommandKey menuCommandKey, object data)
            {
                _key = menuCommandKey;
                _value = data;
            }
        }
            
        #region Private members
        /// <summary>
        /// Receives every load, save, close and dialog-owner request; the menu itself loads or
        /// saves nothing.
        /// </summary>
        private MainFormInterface m_mainFormInterface;
        /// <summary>
        /// Filled only by CreateMenuItem during construction, where the indexer assignment means
        /// registering a key twice silently replaces the first item. Dynamic recent-project and COM
        /// port items are never added here.
        /// </summary>
        private Dictionary<MenuCommandKey, ToolStripMenuItem> m_keyToMenuCommand = new Dictionary<MenuCommandKey, ToolStripMenuItem>();
        private MenuStrip m_menuControl;
        /// <summary>
        /// Shared between COMPorts_DropDownOpening and COMPorts_DropDownClosed. It records which
        /// dynamic items were appended after the On/Offline item and the separator, so closing
        /// removes only those and leaves the static pair in place.
        /// </summary>
        private List<ToolStripMenuItem> m_comPortsSubMenus = new List<ToolStripMenuItem>();

        #endregion
        #region Construction

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="mainFormInterface">Реализация интерфейса главной формы.</param>
        /// <param name="menuControl">Элемент управления, соответствующий меню формы.</param>
        public MenuInterface(MainFormInterface mainFormInterface, MenuStrip menuControl)
        {
            using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
            {
                m_mainFormInterface = mainFormInterface;
                m_menuControl = menuControl;

                // All four top-level menus must be built before the text update below.
                // UpdateMenuCommandTexts looks each key up in m_keyToMenuCommand, and the
                // dictionary indexer throws for a key that is not yet registered.
                m_menuControl.Items.AddRange(new ToolStripMenuItem[] {
                    CreateMenuFile(),
                    CreateMenuView(),
                    CreateMenuSettings(),
                    CreateMenuHelp(),
                });

                UpdateAllLanguageDependantTexts();
                // Subscribing keeps the menu texts in step with later language changes; the
                // initial texts were already applied by the call above.
                Program.UpdateLanguage += new EventHandler(OnUpdateLanguage);
            }
        }

        /// <summary>
        /// Вызывается, когда язык интерфейса изменен.
        /// </summary>
        private void OnUpdateLanguage(object sender, EventArgs e)
        {
            using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
            {
                UpdateAllLanguageDependantTexts();
            }
        }

        /// <summary>
        /// Обновление текстов на всех языко-зависимых элементах.
        /// </summary>
        private void UpdateAllLanguageDependantTexts()
        {
            // Each Update*Texts call covers one top-level menu. Dynamic items are not touched
            // here; they take their resource text when they are regenerated on opening.
            UpdateFileTexts();
            UpdateViewTexts();
            UpdateSettingsTexts();
            UpdateHelpTexts();
        }
        #endregion
        #region GetMenuCommandByKey()

        /// <summary>
        /// Возвращает ссылку на элемента меню ассоциированную с определенным ключом.
        /// </summary>
        /// <param name="menuKey">Ключ элемента меню.</param>
        /// <returns>Ссылку на ассоциированный элемент меню.</returns>
        private ToolStripMenuItem GetMenuCommandByKey(MenuCommandKey menuKey)
        {
            // Throws KeyNotFoundException for any key never passed to CreateMenuItem, such as
            // SettingsCOMPortName. Callers must therefore use only keys of statically created
            // items.
            return m_keyToMenuCommand[menuKey];
        }

        //------------------------------------------------------------------
        /// <summary>
        /// Обновление текста у ассоциированного команедного элемента.
        /// </summary>
        /// <param name="menuKey">Ключ элемента меню.</param>
        /// <param name="text">Текст элемента меню.</param>
        private void UpdateMenuCommandTexts(MenuCommandKey menuKey, string text)
        {
            ToolStripMenuItem menuCommand = GetMenuCommandByKey(menuKey);
            // A null resource string leaves the previous text in place instead of clearing it.
            if (menuCommand != null && text != null)
            {
                menuCommand.Text = text;
            }
        }

        #endregion

        #region CreateMenuItem()

        /// <summary>
        /// Создать элемент меню с установлением ссылки-ключа.
        /// </summary>
        /// <param name="menuKey">Ключ элемента меню.</param>
        /// <returns>Созданный элемент меню.</returns>
        private ToolStripMenuItem CreateMenuItem(MenuCommandKey menuKey)
        {
            // The text is left empty here and filled later by the Update*Texts methods, which is
            // why construction ends with UpdateAllLanguageDependantTexts.
            var menuCommand = new ToolStripMenuItem();

            // Храним внутри пункта меню ключ в список элементов меню.
            menuCommand.Tag = new MenuCommandTag(menuKey, null);

            // Добавляем элемент меню в Dictionary.
            m_keyToMenuCommand[menuKey] = menuCommand;

            return menuCommand;
        }

        #endregion

        #region File dropdown menu

        /// <summary>
        /// Создать выпадающее меню "File".
        /// </summary>
        /// <returns>Созданный элемент меню.</returns>
        private ToolStripMenuItem CreateMenuFile()
        {
            var menuFile = CreateMenuItem(MenuCommandKey.File);
            // Save and Save As availability is recomputed each time the File menu opens rather
            // than kept up to date continuously.
            menuFile.DropDownOpening += new EventHandler(File_DropDownOpening);

            var menuLoad = CreateMenuItem(MenuCommandKey.FileLoad);
            menuLoad.Image = Resources.MenuBmp_Load;
            menuLoad.Click += new EventHandler(FileLoad_Click);

            var menuSave = CreateMenuItem(MenuCommandKey.FileSave);
            menuSave.Image = Resources.MenuBmp_Save;
            menuSave.Click += new EventHandler(FileSave_Click);

            var menuSaveAs = CreateMenuItem(MenuCommandKey.FileSaveAs);
            menuSaveAs.Image = Resources.MenuBmp_SaveAs;
            menuSaveAs.Click += new EventHandler(FileSaveAs_Click);

            var menuRecent = CreateMenuItem(MenuCommandKey.FileRecentProjects);
            // Recent projects get their own opening handler and placeholder child, so their list
            // is rebuilt independently of File_DropDownOpening.
            CreateFileRecentProjsMenuItems(menuRecent);

            var menuExit = CreateMenuItem(MenuCommandKey.FileExit);
            menuExit.Image = Resources.MenuBmp_Exit;
            menuExit.Click += new EventHandler(FileExit_Click);

            // The separators are plain ToolStripSeparator objects not created through
            // CreateMenuItem, so they have no tag and no dictionary entry.
            menuFile.DropDownItems.AddRange(new ToolStripItem[] {
                menuLoad, menuSave, menuSaveAs,
                new ToolStripSeparator(),
                menuRecent,
                new ToolStripSeparator(),
                menuExit,
            });

            return menuFile;
        }

        /// <summary>
        /// Создать дочернее меню для FileRecentProjects (динамически обновляемое).
        /// </summary>
        private void CreateFileRecentProjsMenuItems(ToolStripMenuItem menuParent)
        {
            // Для того, чтобы создать динамическое выпадающее меню, нужно создать один меню-айтем,
            // в котором содержится фейковый меню-айтем (для того, чтобы было выпадающее меню),
            // и при каждом раскрывании меню, устанавливаем новые меню-айтемы для создаваемого меню.
            menuParent.DropDownOpening += new EventHandler(FileRecentProjsMenu_DropDownOpening);

            // Стартовый элемент, происходит дальнейшее перевыделение пунктов меню.
            menuParent.DropDownItems.Add("a");
        }

        private void File_DropDownOpening(object sender, EventArgs e)
        {
            // Both items go through the same method, which sets Enabled from the main form's
            // current tab page, so Save and Save As always share the same enabled state.
            FileSave_Update(GetMenuCommandByKey(MenuCommandKey.FileSave));
            FileSave_Update(GetMenuCommandByKey(MenuCommandKey.FileSaveAs));
            
            // FileRecentProjects обновлется в своем обработчике.
        }

        /// <summary>
        /// Обработчик команды загрузки проекта.
        /// </summary>
        private void FileLoad_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                // Unlike FileRecentProjs_Click, no stored file name is passed; an empty string
                // goes to LoadProject.
                m_mainFormInterface.LoadProject("");
            }
        }

        private void FileSave_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                // The boolean argument is the only difference from FileSaveAs_Click, which passes
                // true to the same method.
                m_mainFormInterface.SaveCurrentModeTabPage(false);
            }
        }

        private void FileSaveAs_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                m_mainFormInterface.SaveCurrentModeTabPage(true);
            }
        }

        private void FileSave_Update(ToolStripMenuItem menuCommand)
        {
            bool visibleSaveble = false;

            // The direct cast requires Tag to be a MenuCommandTag, which holds for every item from
            // CreateMenuItem. Any key other than FileSave or FileSaveAs falls to default and
            // leaves the item unchanged.
            var menuTag = (MenuCommandTag)menuCommand.Tag;
            switch (menuTag.Key)
            {
                case MenuCommandKey.FileSave:
                case MenuCommandKey.FileSaveAs:
                    visibleSaveble = m_mainFormInterface.IsCurrentModeTabPageSaveble();
                    menuCommand.Enabled = visibleSaveble;
                    break;
                default:
                    break;
            }
        }

        private void FileRecentProjsMenu_DropDownOpening(object sender, EventArgs e)
        {
            // Items are collected first and then swapped in together at the end, replacing either
            // the placeholder or the previous list.
            var menuArray = new List<ToolStripMenuItem>();

            StringCollection recentProjects = Program.RecentProjects;
            if(recentProjects.Count > 0)
            {
                // At most four entries are shown, taken from the start of Program.RecentProjects
                // and numbered from 1 with an ampersand mnemonic. For example, with six stored
                // projects the menu shows &1 to &4, built from indices 0 to 3, and the last two
                // are omitted.
                for (int counter = 1; counter <= 4 && counter <= recentProjects.Count; counter++)
                {
                    string fileName = recentProjects[counter - 1];
                    // The displayed text passes the name through PathUtilz.ShortenPathname with
                    // 70, while the tag below keeps the full fileName for loading.
                    ToolStripMenuItem item = new ToolStripMenuItem(string.Format("&{0} {1}", counter, PathUtilz.ShortenPathname(fileName, 70)));
                    item.Tag = new MenuCommandTag(MenuCommandKey.FileRecentProjects, fileName);
                    item.Click += new EventHandler(FileRecentProjs_Click);
                    menuArray.Add(item);
                }
            }
            else
            {
                // An empty list produces a single disabled item. Because it is built here on each
                // opening, its resource text follows the current language.
                var item = new ToolStripMenuItem(Resources.Menu_File_RecentProjects_None);
                item.Enabled = false;
                menuArray.Add(item);
            }

            // Ассоциируем полученные подменюшки с родителем.
            ToolStripMenuItem menuParent = (ToolStripMenuItem)sender;
            // Clearing first removes the placeholder on the first opening and the previous entries
            // on later ones, so entries never accumulate.
            menuParent.DropDownItems.Clear();
            menuParent.DropDownItems.AddRange(menuArray.ToArray());
        }

        /// <summary>
        /// Обработчик выбора элемента неоткрытого меню. Открытие загрузочного файла.
        /// </summary>
        private void FileRecentProjs_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                ToolStripMenuItem itemClicked = sender as ToolStripMenuItem;
                // The tag's Value is the full file name stored when the item was generated, not
                // the shortened display text.
                var itemTag = (MenuCommandTag)itemClicked.Tag;

                m_mainFormInterface.LoadProject((string)itemTag.Value);
            }
        }
        
        /// <summary>
        /// Выход из программы.
        /// </summary>
        private void FileExit_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                // Exit is handed to the main form's Close method rather than ending the process
                // here.
                m_mainFormInterface.Close();
            }
        }

        /// <summary>
        /// Обновить языко-зависимые элементы меню "File".
        /// </summary>
        private void UpdateFileTexts()
        {
            // Only statically registered items are updated here. Recent-project children and the
            // "none" item get their text when they are regenerated.
            UpdateMenuCommandTexts(MenuCommandKey.File, Resources.Menu_File);
            UpdateMenuCommandTexts(MenuCommandKey.FileLoad, Resources.Menu_File_Load);
            UpdateMenuCommandTexts(MenuCommandKey.FileSave, Resources.Menu_File_Save);
            UpdateMenuCommandTexts(MenuCommandKey.FileSaveAs, Resources.Menu_File_SaveAs);
            UpdateMenuCommandTexts(MenuCommandKey.FileRecentProjects, Resources.Menu_File_RecentProjects);
            UpdateMenuCommandTexts(MenuCommandKey.FileExit, Resources.Menu_File_Exit);
        }

        #endregion
        #region View dropdown menu

        /// <summary>
        /// Создать выпадающее меню "View".
        /// </summary>
        /// <returns>Созданный элемент меню.</returns>
        private ToolStripMenuItem CreateMenuView()
        {
            var menuView = CreateMenuItem(MenuCommandKey.View);

            // Создание суб-меню "Языковые параметры".
            var menuSetLang = CreateMenuItem(MenuCommandKey.ViewLanguage);
            // The check marks of the language items are refreshed from Program.Language each time
            // this submenu opens.
            menuSetLang.DropDownOpening += new EventHandler(ViewLang_DropDownOpening);
            menuSetLang.Image = Resources.MenuBmp_Languages;
            CreateSpecificLanguages(menuSetLang);
                        
            menuView.DropDownItems.AddRange(new ToolStripMenuItem[] {
                menuSetLang,
            });

            return menuView;
        }

        /// <summary>
        /// Генерировать подменюшки для выбора языка.
        /// </summary>
        private void CreateSpecificLanguages(ToolStripMenuItem menuParent)
        {
            // Adding a language needs a new enum value, an entry in this array, a text line in
            // UpdateViewTexts and cases in both OnViewLanguage_Update and OnViewLanguage_Selected.
            // Without those cases the item never gets a check mark, or it is ignored when clicked.
            var langArray = new MenuCmdDesc[] {
                new MenuCmdDesc(MenuCommandKey.ViewLanguageEnglish, Resources.MenuBmp_English),
                new MenuCmdDesc(MenuCommandKey.ViewLanguageRussian, Resources.MenuBmp_Russian),
            };

            // Создаем меню списка языков для выбора.
            foreach (MenuCmdDesc item in langArray)
            {
                // Language items go through CreateMenuItem, so they are registered and get their
                // text from UpdateViewTexts like the other static items.
                var menuLang = CreateMenuItem(item.Key);
                menuLang.Click += new EventHandler(OnViewLanguage_Selected);
                menuLang.Image = item.Image;

                menuParent.DropDownItems.Add(menuLang);
            }
        }

        /// <summary>
        /// Обновить языко-зависимые элементы меню "View".
        /// </summary>
        private void UpdateViewTexts()
        {
            UpdateMenuCommandTexts(MenuCommandKey.View, Resources.Menu_View);

            UpdateMenuCommandTexts(MenuCommandKey.ViewLanguage, Resources.Menu_View_Language);
            UpdateMenuCommandTexts(MenuCommandKey.ViewLanguageEnglish, Resources.Menu_View_Lang_English);
            UpdateMenuCommandTexts(MenuCommandKey.ViewLanguageRussian, Resources.Menu_View_Lang_Russian);
        }

        //-------------------------------------------------------------------------------
        // Обработчики установки языков.
        //-------------------------------------------------------------------------------
        
        /// <summary>
        /// Обработчик выпадающего списка установки языков.
        /// </summary>
        private void ViewLang_DropDownOpening(object sender, EventArgs e)
        {
            // Each item is checked independently, so at most one is checked, and none is when the
            // culture name matches neither.
            OnViewLanguage_Update(GetMenuCommandByKey(MenuCommandKey.ViewLanguageEnglish));
            OnViewLanguage_Update(GetMenuCommandByKey(MenuCommandKey.ViewLanguageRussian));            
        }

        private void OnViewLanguage_Update(ToolStripMenuItem menuCommand)
        {
            bool curLang = false;
            var menuTag = (MenuCommandTag)menuCommand.Tag;
            switch (menuTag.Key)
            {
                case MenuCommandKey.ViewLanguageEnglish:
                    // The match is on the exact CultureInfo.Name, so a specific culture such as
                    // one named en-US leaves both language items unchecked.
                    curLang = Program.Language.Name == "en";
                    break;
                case MenuCommandKey.ViewLanguageRussian:
                    curLang = Program.Language.Name == "ru";
                    break;
                default:
                    // Any other key returns before Checked is assigned, leaving the item as it
                    // was.
                    return;
            }
            menuCommand.Checked = curLang;
        }

        /// <summary>
        /// Установка языка независимо от окружения.
        /// (имею ввиду, что Program.Language является глобальным, и используется во всех
        ///  местах программы).
        /// </summary>
        private void OnViewLanguage_Selected(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                ToolStripMenuItem itemClicked = sender as ToolStripMenuItem;                
                string lang = "";
                
                // Преобразуем номер пункта меню в определенный пункт языка.
                var menuTag = (MenuCommandTag)itemClicked.Tag;
                // The tag key of the clicked item decides the culture name. For example, the
                // English item yields "en", and Program.Language then becomes new
                // CultureInfo("en").
                switch (menuTag.Key)
                {
                    case MenuCommandKey.ViewLanguageEnglish:
                        lang = "en";
                        break;
                    
                    case MenuCommandKey.ViewLanguageRussian:
                        lang = "ru";
                        break;

                    default:
                        // Не предусмотрен языковой пакет для этой ID.
                        return;
                }
                // This is logged only for recognised keys, since the default branch has already
                // returned. This handler does not refresh menu texts itself; that happens in
                // OnUpdateLanguage when Program.UpdateLanguage fires.
                l_tracer.Info("Language='{0}' selected.", lang);
                
                // Устанавливаем язык в системе, это работает на все окружение программ,
                // т.к. Program.Language является глобальной переменной определенной в Program.cs
                Program.Language = new CultureInfo(lang);
            }
        }

        #endregion
        #region Settings dropdown menu

        private ToolStripMenuItem CreateMenuSettings()
        {
            var menuSettings = CreateMenuItem(MenuCommandKey.Settings);
            // The skip and verify check marks are resynchronised from Program.Config whenever
            // Settings opens.
            menuSettings.DropDownOpening += new EventHandler(Settings_DropDownOpening);


            var menuCOMPort = CreateMenuItem(MenuCommandKey.SettingsCOMPort);
            menuCOMPort.Image = Resources.MenuBmp_COMPort;
            CreateCOMPorts(menuCOMPort);
            
            var menuSkipInvalidBlock = CreateMenuItem(MenuCommandKey.SettingsSkipInvalidBlocks);
            // Neither checkable item uses CheckOnClick. The click handlers toggle Checked
            // themselves and then write the result to Program.Config.
            menuSkipInvalidBlock.Click += new EventHandler(SkipInvalidBlocks_Click);
            

            var menuVerifyBlocks = CreateMenuItem(MenuCommandKey.SettingsVerifyBlocks);
            menuVerifyBlocks.Click += new EventHandler(VerifyBlocks_Click);
            
            menuSettings.DropDownItems.AddRange(new ToolStripItem[] {
                menuCOMPort,
                menuSkipInvalidBlock,
                menuVerifyBlocks,
            });

            return menuSettings;
        }

        private void CreateCOMPorts(ToolStripMenuItem menuParent)
        {
            // Загрузить полный список COM'ов.
            menuParent.DropDownOpening += new EventHandler(COMPorts_DropDownOpening);
            // DropDownClosed is paired with DropDownOpening so that items appended on opening are
            // removed again, leaving only the two static entries between uses.
            menuParent.DropDownClosed += new EventHandler(COMPorts_DropDownClosed);

            // Статичный элемент для On/Offline.
            ToolStripMenuItem menuOnOffline = CreateMenuItem(MenuCommandKey.SettingsCOMPortOnOffLine);
            // The On/Offline item and the generated port items share COMPort_Click, which tells
            // them apart by the tag key.
            menuOnOffline.Click += new EventHandler(COMPort_Click);
            
            menuParent.DropDownItems.AddRange(new ToolStripItem[] {
                menuOnOffline,
                new ToolStripSeparator(),
            });

            // остальные COM-порты динамически присоединямся к ранее созданным
            // с COMPorts_DropDownOpening() и disjoint ассоциируем с COMPorts_DropDownClosed().
        }


        private void Settings_DropDownOpening(object sender, EventArgs e)
        {
            SkipInvalidBlocks_Update(GetMenuCommandByKey(MenuCommandKey.SettingsSkipInvalidBlocks));
            VerifyBlocks_Update(GetMenuCommandByKey(MenuCommandKey.SettingsVerifyBlocks));

            // SettingsCOMPort нужно перегенерировать, поэтому производим это в своем обработчке DropDownOpening.
        }

        private void COMPorts_DropDownOpening(object sender, EventArgs e)
        {
            ToolStripMenuItem menuParent = (ToolStripMenuItem)sender;
            
            // Обновляем пункт On/Offline.
            COMPort_Update(GetMenuCommandByKey(MenuCommandKey.SettingsCOMPortOnOffLine));

            // Перегенерируем меню COM-ов.
            // Получаем COM-порты из менеджера Program.
            SortedListOfPorts l_comPortNames = Program.CommPortNames;
            // Each port description becomes one item, with NameForUI as its display text and
            // ComPortName in its tag for the click handler. COMPort_Update sets its checked and
            // enabled state before it is shown.
            foreach (IPortDescription portDesc in l_comPortNames)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(portDesc.NameForUI);
                item.Tag = new MenuCommandTag(MenuCommandKey.SettingsCOMPortName, portDesc.ComPortName);
                item.Click += new EventHandler(COMPort_Click);
                COMPort_Update(item);
                // Recording the item lets COMPorts_DropDownClosed remove exactly these entries
                // later.
                m_comPortsSubMenus.Add(item);
            }
                        
            // Информация о том, что COM-порты не найдены.
            if (l_comPortNames.Count == 0)
            {
                // The not-found item is disabled and has no click handler. It is also recorded in
                // m_comPortsSubMenus so that closing removes it as well.
                ToolStripMenuItem noCOMInfo = new ToolStripMenuItem( Resources.Menu_Settings_COMPortNotFound );
                noCOMInfo.Enabled = false;
                noCOMInfo.Tag = new MenuCommandTag(MenuCommandKey.SettingsCOMPortNotFound, null);
                m_comPortsSubMenus.Add(noCOMInfo);
            }

            // Ассоциируем полученные подменюшки с родителем.
            menuParent.DropDownItems.AddRange(m_comPortsSubMenus.ToArray());
        }

        private void COMPorts_DropDownClosed(object sender, EventArgs e)
        {
            // Очищаем подменюшки COM-портов при закрывании меню.
            ToolStripMenuItem menuParent = (ToolStripMenuItem)sender;
            // Items are removed one by one rather than with Clear, so the On/Offline item and the
            // separator created in CreateCOMPorts stay in the dropdown.
            foreach (ToolStripMenuItem item in m_comPortsSubMenus)
            {
                menuParent.DropDownItems.Remove(item);
            }
            // Emptying the list after removal stops the next opening from re-adding or removing
            // stale items.
            m_comPortsSubMenus.Clear();
        }

        /// <summary>
        /// Обновить языко-зависимые элементы меню "Settings".
        /// </summary>
        private void UpdateSettingsTexts()
        {
            // The On/Offline item is absent here because COMPort_Update sets its text on each
            // opening, and the port items take their names from the port descriptions.
            UpdateMenuCommandTexts(MenuCommandKey.Settings, Resources.Menu_Settings);
            UpdateMenuCommandTexts(MenuCommandKey.SettingsCOMPort, Resources.Menu_Settings_COMPort);
            UpdateMenuCommandTexts(MenuCommandKey.SettingsSkipInvalidBlocks, Resources.Menu_Settings_SkipInvalidBlocks);
            UpdateMenuCommandTexts(MenuCommandKey.SettingsVerifyBlocks, Resources.Menu_Settings_VerifyBlocks);
        }

        //-------------------------------------------------------------------------------

        private void COMPort_Update(object sender)
        {
            // The parameter is typed object but treated as a ToolStripMenuItem carrying a
            // MenuCommandTag; both callers pass such items.
            ToolStripMenuItem menuCommand = sender as ToolStripMenuItem;

            bool visibleChecked = false;
            bool visibleEnabled = false;

            // Текущее состояние приложения.
            TransportState.TypeOfConnectionState state = Program.TransportContainer.GetCachedConnectionState();
            // GetCachedConnectionState and GetCachedCOMPortName supply the state and port name
            // that every branch below compares against.
            string curComPort = Program.TransportContainer.GetCachedCOMPortName();
            
            var menuTag = (MenuCommandTag)menuCommand.Tag;
            switch (menuTag.Key)
            {
                // On/Offline 
                case MenuCommandKey.SettingsCOMPortOnOffLine:
                    // When offline, the item is checked and shows the online text, and it is
                    // enabled only if the cached port name is non-empty. For example, an offline
                    // state with an empty name gives a checked but disabled item.
                    visibleChecked = state == TransportState.TypeOfConnectionState.Offline;
                    if (visibleChecked)
                    {
                        menuCommand.Text = Resources.Menu_Settings_COMPortOnline;
                        visibleEnabled = (state != TransportState.TypeOfConnectionState.OperationInProgress) &&
                                         (curComPort.Length > 0);
                    }
                    else
                    {
                        // When not offline, the item shows the offline text, stays unchecked and
                        // is enabled in every state except OperationInProgress.
                        menuCommand.Text = Resources.Menu_Settings_COMPortOffline;
                        visibleEnabled = (state != TransportState.TypeOfConnectionState.OperationInProgress);
                    }
                    break;
                
                // Элементы COM-портов.
                case MenuCommandKey.SettingsCOMPortName:
                    // A port item is checked only while not offline and only when its stored name
                    // equals the cached port name, so no port is checked while offline.
                    if (state != TransportState.TypeOfConnectionState.Offline)
                    {
                        visibleChecked = (((string)menuTag.Value) == Program.TransportContainer.GetCachedCOMPortName());
                    }
                    // Port items are disabled only during OperationInProgress, like the On/Offline
                    // item in its connected branch.
                    visibleEnabled = (state != TransportState.TypeOfConnectionState.OperationInProgress);
                    break;
                
                default:
                    // Any other key returns before the final assignments, leaving the item's
                    // Checked and Enabled as they were.
                    return;
            }

            menuCommand.Checked = visibleChecked;
            menuCommand.Enabled = visibleEnabled;
        }

        private void COMPort_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
                var menuTag = (MenuCommandTag)clickedItem.Tag;
                switch (menuTag.Key)
                {
                    // On/Offline 
                    case MenuCommandKey.SettingsCOMPortOnOffLine:
                        l_tracer.Info("On/Offline selected.");
                        // The direction is worked out at click time: Offline means go online with
                        // the cached port name, and any other state means go offline.
                        TransportState.TypeOfConnectionState l_state = Program.TransportContainer.GetCachedConnectionState();
                        string l_comPortName = Program.TransportContainer.GetCachedCOMPortName();
                        bool goOnline = l_state == TransportState.TypeOfConnectionState.Offline;
                        Program.SwitchOnOffLine(goOnline, l_comPortName);
                        break;

                    // Элементы COM-портов.
                    case MenuCommandKey.SettingsCOMPortName:
                    {
                        var comPortName = (string)menuTag.Value;
                        l_tracer.Info("'{0}' selected.", comPortName);
                        // Choosing a port always requests online with that port, whatever the
                        // current state.
                        Program.SwitchOnOffLine(true, comPortName);
                    }
                    break;

                    default:
                        break;
                }
            }
        }
        //-------------------------------------------------------------------------------

        private void SkipInvalidBlocks_Update(ToolStripMenuItem menuCommand)
        {
            // Resyncs the check mark with Program.Config, so a value changed elsewhere shows the
            // next time Settings opens.
            menuCommand.Checked = Program.Config.Programming_SkipInvalidBlocks;
        }

        private void VerifyBlocks_Update(ToolStripMenuItem menuCommand)
        {
            menuCommand.Checked = Program.Config.Programming_VerifyBlocks;
        }

        private void SkipInvalidBlocks_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuCommand = sender as ToolStripMenuItem;
            // The toggle is applied to the item first and the new value is then copied to the
            // config, so the menu and the config agree after each click.
            menuCommand.Checked = !menuCommand.Checked;
            Program.Config.Programming_SkipInvalidBlocks = menuCommand.Checked;
        }

        private void VerifyBlocks_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuCommand = sender as ToolStripMenuItem;
            menuCommand.Checked = !menuCommand.Checked;
            Program.Config.Programming_VerifyBlocks = menuCommand.Checked;
        }

        #endregion
        #region Help dropdown menu


        private ToolStripMenuItem CreateMenuHelp()
        {
            var menuHelp = CreateMenuItem(MenuCommandKey.Help);
            // Help_DropDownOpening refreshes only the update entry; the About entry's Enabled is
            // never changed, so it stays enabled.
            menuHelp.DropDownOpening += new EventHandler(Help_DropDownOpening);

            var menuAbout = CreateMenuItem(MenuCommandKey.HelpAbout);
            menuAbout.Image = Resources.MenuBmp_About;
            menuAbout.Click += new EventHandler(HelpAbout_Click);

            var menuUpdate = CreateMenuItem(MenuCommandKey.HelpUpdate);
            menuUpdate.Image = Resources.MenuBmp_Update;
            menuUpdate.Click += new EventHandler(HelpUpdate_Click);
            
            menuHelp.DropDownItems.AddRange(new ToolStripItem[] {
                menuAbout,
                menuUpdate,
            });

            return menuHelp;
        }

        private void Help_DropDownOpening(object sender, EventArgs e)
        {
            HelpUpdate_Update(GetMenuCommandByKey(MenuCommandKey.HelpUpdate));
        }

        private void HelpAbout_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                using (Form aboutForm = new AboutForm())
                {
                    // The main form is passed as owner so the dialog is modal to it, and the using
                    // block disposes the dialog after ShowDialog returns.
                    aboutForm.ShowDialog(m_mainFormInterface.Form);
                }
            }
        }

        private void HelpUpdate_Update(object sender)
        {
            ToolStripMenuItem menuCommand = sender as ToolStripMenuItem;
            var comState = Program.TransportContainer.GetCachedConnectionState();
            // The update wizard entry is disabled while a transport operation is in progress, and
            // this is rechecked each time Help opens.
            menuCommand.Enabled = (comState != TransportState.TypeOfConnectionState.OperationInProgress);
        }

        private void HelpUpdate_Click(object sender, EventArgs e)
        {
            using (var l_tracer = new SscContextTracer(Program.Tracer))
            {
                Program.ShowUpdateWizard();
            }
        }

        /// <summary>
        /// Обновить языко-зависимые элементы меню "Help".
        /// </summary>
        private void UpdateHelpTexts()
        {
            UpdateMenuCommandTexts(MenuCommandKey.Help, Resources.Menu_Help);
            UpdateMenuCommandTexts(MenuCommandKey.HelpAbout, Resources.Menu_Help_About);
            UpdateMenuCommandTexts(MenuCommandKey.HelpUpdate, Resources.Menu_Help_UpdateWizard);
        }

        #endregion

        #region MenuCmdDesc
        /// <summary>
        /// Pairs a language key with its image for the table in CreateSpecificLanguages and is used
        /// only while the menu is built.
        /// </summary>
        private class MenuCmdDesc
        {
            public MenuCommandKey Key;
            public Bitmap Image;
            public MenuCmdDesc(MenuCommandKey key, Bitmap bitmap)
            {
                Key = key;
                Image = bitmap;
            }
        }
        #endregion
    }
}
