/*
 * Loads a flat JSON map of keys to strings for one language, either from resources embedded in an
 * assembly or from files read through the MvvmCross file store, and answers text lookups from it.
 * Each constructor records its source and calls the matching Initialize overload. ChangeLanguage
 * later picks the overload by whether an assembly name was set, so it reloads from the same
 * source. The assembly route tries the current language and then the default one, while the file
 * route tries only the current language; both end with an empty dictionary when no file is found.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using MvvmCross.Localization;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;

namespace Galnolio.MvvmCross.TranslatePlugin
{
    public class TranslatePlugin : ITranslatePlugin
    {
        /// <summary>
        /// Directory for the file-store route; ChangeLanguage passes it back to Initialize(string).
        /// </summary>
        private string path;
        /// <summary>
        /// Set only by the assembly constructors; ChangeLanguage takes the embedded-resource route
        /// when this is non-null.
        /// </summary>
        private AssemblyName assemblyName;
        /// <summary>
        /// Replaced as a whole on each load; both GetText overloads read it.
        /// </summary>
        private Dictionary<string, string> dictionary;
        /// <summary>
        /// Stays "en" unless a constructor is given a language, and ChangeLanguage never alters it,
        /// so it remains the assembly fallback.
        /// </summary>
        private string defaultLanguage = "en";
        private string currentLanguage = "en";

        #region Constructors
        /// <summary>
        /// Loads strings files from assembly.
        /// Assumes string files are embedded as "#assembly.Translate.string-#language.json"
        /// </summary>
        /// <param name="assemblyName">The assembly.</param>
        public TranslatePlugin(AssemblyName assemblyName)
        {
            this.assemblyName = assemblyName;
            this.Initialize();
        }

        /// <summary>
        /// Loads strings from file path
        /// Assumes string files are in a "path/Translate/string-#language.json"
        /// </summary>
        /// <param name="path">File path to directory with string files.</param>
        public TranslatePlugin(string path)
        {
            this.path = path;
            this.Initialize(path);
        }

        /// <summary>
        /// Loads strings files from assembly.
        /// Assumes string files are embedded as "#assembly.Translate.string-#language.json"
        /// </summary>
        /// <param name="assemblyName">The assembly.</param>
        /// <param name="defaultLanguage">Default Language e.g ("HR")</param>
        public TranslatePlugin(AssemblyName assemblyName, string defaultLanguage)
        {
            this.defaultLanguage = defaultLanguage;
            this.currentLanguage = defaultLanguage;
            this.assemblyName = assemblyName;
            this.Initialize();
        }

        /// <summary>
        /// Loads strings from file path
        /// Assumes string files are in a "path/Translate/string-#language.json"
        /// </summary>
        /// <param name="path">File path to directory with string files.</param>
        /// <param name="defaultLanguage">Default Language e.g ("HR")</param>
        public TranslatePlugin(string path, string defaultLanguage)
        {
            this.defaultLanguage = defaultLanguage;
            this.currentLanguage = defaultLanguage;
            this.path = path;
            this.Initialize(path);
        }
        #endregion

        #region Public Methods
        public string CurrentLanguage
        {
            get { return this.currentLanguage; }
        }

        public string GetText(string key)
        {
            // A missing key yields an empty string, unlike the formatting overload, which returns
            // the key itself; a null key makes the dictionary throw ArgumentNullException.
            if (this.dictionary.ContainsKey(key))
            {
                return this.dictionary[key];
            }
            return string.Empty;
        }

        public string GetText(string key, params object[] args)
        {
            if (this.dictionary.ContainsKey(key))
            {
                // The stored text is a composite format template, e.g. "{0} items" with args 3
                // gives "3 items"; a placeholder indexing past args throws FormatException.
                return string.Format(this.dictionary[key], args);
            }
            return key;
        }

        public void ChangeLanguage(string language)
        {
            // Set before reloading because both Initialize overloads build their file names from
            // currentLanguage.
            this.currentLanguage = language;
            if (this.assemblyName != null)
            {
                Initialize();
            }
            else
            {
                this.Initialize(this.path);
            }
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            var assembly = Assembly.Load(assemblyName);

            // Generate string file names for current and default languages
            string assemblyStringPathWithlang = string.Format("{0}.Translate.string-{1}.json", assemblyName.Name, currentLanguage);
            // E.g. assembly "App", current "hr", default "en" gives "App.Translate.string-hr.json"
            // first and "App.Translate.string-en.json" second.
            string assemblyStringPath = string.Format("{0}.Translate.string-{1}.json", assemblyName.Name, defaultLanguage);
        
            // Is path valid?
            if (ReadFromAssemblyStream(assemblyStringPathWithlang , assembly))
            {
                return;
            }
            // When both languages are equal the names match, so the second read is skipped.
            if (assemblyStringPath != assemblyStringPathWithlang && ReadFromAssemblyStream(assemblyStringPath, assembly))
            {
                return;
            }

            // String file not found, create empty dictionary
            dictionary = new Dictionary<string, string>();
        }

        private bool ReadFromAssemblyStream(string name, Assembly assembly)
        {
            // GetManifestResourceStream returns null when no resource has this exact name, and the
            // using statement accepts null.
            using (Stream embeddedStream = assembly.GetManifestResourceStream(name))
            {
                if (embeddedStream != null)
                {
                    using (StreamReader sr = new StreamReader(embeddedStream))
                    {
                        string dictionaryJson = sr.ReadToEnd();
                        // The JSON must be a single object whose values are strings; the result
                        // replaces the whole dictionary.
                        this.dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(dictionaryJson);
                        return true;
                    }
                }
            }
            return false;
        }

        private void Initialize(string path)
        {
            var relativePath = GetRelativePath(this.currentLanguage);
            // IMvxFileStore must already be registered in the Mvx container whenever this runs,
            // both at construction and on every language change.
            var fileStore = Mvx.Resolve<IMvxFileStore>();
          
                // Reassigns only the parameter, not the field, e.g. "data" and "hr" become
                // "data/Translate/string-hr.json" with the platform separator.
                path = System.IO.Path.Combine( path, relativePath );
                string dictionaryJson;
                // No retry with the default language here; a missing or unreadable file leaves an
                // empty dictionary.
                if (fileStore.Exists(path) && fileStore.TryReadTextFile(path, out dictionaryJson))
                {
                    this.dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(dictionaryJson);
                }
                else
                {
                    this.dictionary = new Dictionary<string, string>();
                }
        }

        private string GetRelativePath(string language)
        {
            return System.IO.Path.Combine("Translate", string.Format("string-{0}.json", language));
        }
        #endregion
    }
}
