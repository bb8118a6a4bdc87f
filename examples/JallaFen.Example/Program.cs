/*
 * Drives a JallaFen scene transition outside the Unity player: scenes are registered with Host as
 * builder lambdas, Program subscribes to OnSceneLoadCompleted, Boot is loaded, and frames run
 * until the event sets _loaded or 100 frames pass. The exit code is 0 after the panel is opened
 * and reported, 1 when the menu never finished loading.
 */
using System;
using System.Reflection;
using JallaFen;
using JallaFen.UI;
using UnityEngine;

namespace JallaFen.Example
{
    /// <summary>
    /// Plays the host's part that Unity plays: registers a boot scene and a menu scene, loads the boot scene and
    /// runs frames until the transition to the menu completes, then opens the menu's panel through UIManager.
    /// </summary>
    public class Program : IEventHandler<OnSceneLoadCompleted>
    {
        bool _loaded;

        public void Handle(OnSceneLoadCompleted @event) { _loaded = true; }

        /// <summary>Sets a serialized field, as the inspector would.</summary>
        static void Set(object target, string field, object value)
        {
            // GetField returns null for a misspelled name, and the call then throws
            // NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static int Main()
        {
            Host.RegisterScene("Boot", () =>
            {
                var application = new GameObject("Application");
                application.AddComponent<ApplicationController>();
                // The boot scene holds the controller and a transition whose private _nextScene is
                // Menu.
                Set(application.AddComponent<SceneTransitionOnStart>(), "_nextScene", "Menu");
            });
            Host.RegisterScene("Menu", () =>
            {
                // SceneManager's Awake registers it with ApplicationController; its name and scene
                // are printed at the end.
                new GameObject("MenuSceneManager").AddComponent<JallaFen.SceneManager>();
                var manager = new GameObject("UI").AddComponent<UIManager>();
                var panel = new GameObject("MainMenu").AddComponent<Panel>();
                panel.transform.SetParent(manager.transform);
                panel.Close();
                manager.RegisterPanel(panel);
            });

            var program = new Program();
            // Subscribed before Boot loads, so the completion event cannot be published before
            // Program listens.
            ApplicationController.Events.Subscribe(program);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");
            // At most 100 frames; the loop stops as soon as Handle sets _loaded.
            for (int frame = 0; frame < 100 && !program._loaded; frame++)
                Host.RunFrame();
            if (!program._loaded)
            {
                Console.WriteLine("The menu scene did not load.");
                return 1;
            }

            UIManager.Current.OpenPanel("MainMenu");
            Host.RunFrame();
            var open = UIManager.Current.GetPanel("MainMenu");
            Console.WriteLine("Active scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Console.WriteLine("Current scene manager: " + ApplicationController.CurrentSceneManager.name + " of scene " + ApplicationController.CurrentSceneManager.SceneName);
            Console.WriteLine("Open panel: " + open.name + " (open: " + open.isOpen + ")");
            return 0;
        }
    }
}
