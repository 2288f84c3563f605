/*
 * A static front end that starts the help viewer UI, holds its one WindowController and passes
 * host requests on to it. Init must run first: it initializes the toolkit and builds the window
 * view, model and controller. In standalone mode it also shows a splash screen during setup, then
 * opens the main window and the no-bindings prompt. Run blocks in the toolkit's Run call and, when
 * that returns, disposes the toolkit and ends the process. Most other methods use windowController
 * directly, so they would throw before Init has run.
 */
namespace NewGenViewerMVC.App
{
    using System;
    using System.Collections.Generic;

    using Melmedex.UI.Toolkit.Drawing;
    using NewGenViewerMVC.Views.Views;
    using NewGenViewerMVC.Views.Controllers;
    using NewGenViewerMVC.Models;
    using NewGenViewerMVC.Models.Settings;

    using HelpViewer.Lib;
    using System.Windows.Forms;
    using NewGenViewerMVC.Controls;
    using NewGenViewerMVC.Data;

    public class App 
    { 
        /// <summary>
        /// Shared by every public method and assigned only in Init.
        /// </summary>
        static WindowController windowController;
        static string version;

        public static void Init(string _version, bool standaloneMode, string language)
        {
            version = _version;

            Melmedex.UI.Toolkit.Application.Initialize();
            
            // The splash covers view and controller construction and is hidden before the main
            // window appears.
            if (standaloneMode) SplashControl.Show();

            var windowView = new WindowView(new Size(600, 300), new Size(1000, 800), language);
            var windowModel = new WindowModel();

            windowController = new WindowController(windowView, windowModel, version, language);
            // Filtered topics start hidden, before the window is shown in either mode.
            windowView.HideFilteredTopics();

            if (standaloneMode)
            {
                SplashControl.Hide();
                
                windowController.StandaloneMode = true;
                windowController.ShowMainWindow();
                ShowNoBindingsMessage();
            }
            else windowController.StandaloneMode = false;
        }

        public static void Run()
        {
            Melmedex.UI.Toolkit.Application.Run();

            Shutdown();   
        }

        public static void ShowNoBindingsMessage()
        {
            string filePath = windowController.ShowNoBindingsMessage();
            
            // A null or empty path means no file was chosen, so the table of contents and open
            // tabs stay as they are.
            if (!string.IsNullOrEmpty(filePath))
            {
                windowController.RefreshTOC(filePath);
                windowController.CloseAllTabs();
            }  
        }

        public static void SetHtmlTabRelativePath(string relativePath)
        {
            windowController.SetHtmlTabRelativePath(relativePath);
        }

        public static void ShowInvalidHelpCallMessage(string input)
        {
            windowController.ShowInvalidHelpCallMessage(input);
        }

        public static List<TreeViewBinding> FindBindingByFileName(string fileName)
        {
            // Unlike the other methods, this returns null instead of throwing when Init has not
            // run.
            return windowController != null ? windowController.FindBindingByFileName(fileName) : null;
        }

        public static bool Show()
        {
            return windowController.ShowMainWindow();
        }

        public static void Hide()
        {
            windowController.HideMainWindow();
        }

        static void Shutdown()
        {
            Melmedex.UI.Toolkit.Application.Dispose();
            // Exiting here means no caller code after Run ever executes.
            System.Environment.Exit(0);
        }

        public static void Stop()
        {
            Melmedex.UI.Toolkit.Application.Quit();
        }

        /// <summary>
        /// The online address of a help page, in the current language.
        /// </summary>
        public static string GetURL(string version, string relPath)
        {
            // The language code is read from the global settings at each call, so a language
            // change affects later URLs.
            return InternetConnector.LaunchBrowser.GetURL(version, relPath, false, AppSettings.Globals.getCurrentLanguageCode());
        }

        public static void SetRemoteHelpPath(string remoteHelpPath, string version)
        {
            // Settings are created per version, so each version keeps its own remote help
            // location, which is written out at once.
            HelpLocationSettingsModel helpLocationSettings = new HelpLocationSettingsModel(version);
            helpLocationSettings.HelpLocation = remoteHelpPath;
            helpLocationSettings.SaveSettings();
        }
    }
}
