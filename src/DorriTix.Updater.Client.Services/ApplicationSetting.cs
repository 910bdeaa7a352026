using DorriTix.Updater.Client.Services.Abstractions;
using DorriTix.Updater.Client.Services.Models;
using Utf8Json;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;

namespace DorriTix.Updater.Client.Services
{
    /// <summary>
    /// Represents the application's settings and provides methods for reading, updating, and managing them.
    /// </summary>
    /// <remarks>
    /// This class reads settings from a JSON file and provides functionality
    /// for updating and persisting changes to the settings file. The settings file is located at "Resources\\customsettings.json"
    /// within the application's directory.
    /// </remarks>
    public class ApplicationSetting : IApplicationSetting, IDisposable
    {
        private bool _disposedValue;

        /// <summary>
        /// Represents the full file path to the application setting file.
        /// </summary>
        private readonly string _filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources\\customsettings.json");
        
        /// <summary>
        /// Gets a subject that emits <see cref="CustomSetting"/> objects whenever a value change occurs.
        /// </summary>
        /// <remarks>
        /// Subscribers can use this property to observe changes to custom settings in a reactive manner.
        /// </remarks>
        public Subject<CustomSetting> ValueChanged { get; } = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSetting"/> class and reads the application settings.
        /// </summary>
        /// <remarks>
        /// The <see cref="Value"/> property is initialized with the settings loaded from the configuration file.
        /// </remarks>
        public ApplicationSetting()
        {
            // A missing or malformed settings file makes the constructor throw.
            Value = ReadSettings();            
        }

        /// <summary>
        /// Releases all resources used by the <see cref="ApplicationSetting"/> class.
        /// </summary>
        /// <remarks>
        /// This method is part of the <see cref="IDisposable"/> interface and ensures that any
        /// unmanaged resources or other disposable objects are properly cleaned up. It calls the
        /// <see cref="Dispose(bool)"/> method with the parameter set to <c>true</c> to release
        /// both managed and unmanaged resources. After calling this method, the object should
        /// no longer be used.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ApplicationSetting"/> class.
        /// Releases unmanaged resources used by the object if it has been disposed.
        /// </summary>
        /// <remarks>
        /// This destructor is called by the garbage collector when the object is no longer referenced.
        /// It ensures that resources are properly released even if <see cref="Dispose(bool)"/> is not explicitly called.
        /// </remarks>
        ~ApplicationSetting()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the current application settings as a <see cref="CustomSetting"/> object.
        /// </summary>
        /// <remarks>
        /// The <see cref="Value"/> property represents the most recently loaded or updated application settings.
        /// It is initialized when the <see cref="ApplicationSetting"/> instance is created and can be updated 
        /// through the <see cref="AddOrUpdate{T}"/> method.
        /// </remarks>
        public CustomSetting Value { get; private set; }

        /// <summary>
        /// Adds or updates a value in the application settings file based on the specified key path.
        /// </summary>
        /// <typeparam name="T">The type of the value to be added or updated.</typeparam>
        /// <param name="sectionPathKey">The key path, separated by colons (e.g., "Section:Key"), indicating where the value should be added or updated in the settings file.</param>
        /// <param name="value">The value to be added or updated in the settings file.</param>
        /// <remarks>
        /// This method reads the existing settings file, updates or adds the specified key-value pair, 
        /// and writes the updated JSON back to the file. It also updates the <see cref="Value"/> property 
        /// and triggers the <see cref="ValueChanged"/> subject with the updated settings.
        /// </remarks>
        public void AddOrUpdate<T>(string sectionPathKey, T value)
        {
            // The file is parsed into a dynamic tree instead of reusing Value, so keys that
            // CustomSetting does not map are kept when the file is rewritten.
            var jsonObj = JsonSerializer.Deserialize<dynamic>(File.ReadAllText(_filePath));
            SetValueRecursively(sectionPathKey, jsonObj, value);
            string result = JsonSerializer.ToJsonString(jsonObj);
            // The file is written before Value changes. If the write throws, Value and subscribers
            // still hold the previous settings.
            File.WriteAllText(_filePath, result);
            // Value is rebuilt from the text just written, so it always matches the file content.
            Value = JsonSerializer.Deserialize<CustomSetting>(result);
            // Subscribers are notified only after both the file and Value are updated. After
            // Dispose, the subject is disposed and this call throws.
            ValueChanged?.OnNext(Value);
        }

        /// <summary>
        /// Recursively sets a value in a dynamic JSON object based on a hierarchical key path.
        /// </summary>
        /// <typeparam name="T">The type of the value to set.</typeparam>
        /// <param name="sectionPathKey">The hierarchical key path, separated by colons (e.g., "Section:Key").</param>
        /// <param name="jsonObj">The dynamic JSON object to update.</param>
        /// <param name="value">The value to set at the specified key path.</param>
        /// <remarks>
        /// This method navigates through the JSON object using the provided key path and sets the value at the 
        /// last key. Intermediate sections must already exist.
        /// </remarks>
        private static void SetValueRecursively<T>(string sectionPathKey, dynamic jsonObj, T value)
        {
            // Split with a limit of 2 cuts only at the first colon, so "A:B:C" becomes "A" and
            // "B:C", and each recursive call peels off one section. A key with no colon sets the
            // value directly on the object passed in.
            var remainingSections = sectionPathKey.Split(":", 2);
            var currentSection = remainingSections[0];

            if (remainingSections.Length > 1)
            {
                var nextSection = remainingSections[1];
                // The nested section is passed by reference and changed in place, so the root
                // object that AddOrUpdate serializes already carries the change.
                SetValueRecursively(nextSection, jsonObj[currentSection], value);
            }
            else
            {
                // The indexer assignment adds the key if it is absent and replaces it if present.
                // This makes the method add-or-update, but only at the last section.
                jsonObj[currentSection] = value;
            }
        }

        /// <summary>
        /// Reads the application settings from the configuration file and returns them as a <see cref="CustomSetting"/> object.
        /// </summary>
        /// <returns>
        /// A <see cref="CustomSetting"/> object representing the settings read from the configuration file.
        /// </returns>
        /// <remarks>
        /// The configuration file is expected to be located at the path specified by the <c>_filePath</c> field.
        /// Ensure that the file exists and is properly formatted before calling this method.
        /// </remarks>
        private CustomSetting ReadSettings() => JsonSerializer.Deserialize<CustomSetting>(File.ReadAllText(_filePath));

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ApplicationSetting"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        /// <remarks>
        /// This method is called by <see cref="Dispose()"/> and the finalizer to ensure proper cleanup of resources.
        /// When <paramref name="disposing"/> is true, the <see cref="ValueChanged"/> subject is disposed to release its resources.
        /// </remarks>
        private void Dispose(bool disposing)
        {
            // Repeated calls, from Dispose or the finalizer, do nothing after the first.
            if (_disposedValue)
                return;
            // The finalizer passes false so the subject is not touched, because other managed
            // objects may already have been finalized.
            if (disposing)
            {
                ValueChanged?.Dispose();
            }

            _disposedValue = true;
        }
    }
}
