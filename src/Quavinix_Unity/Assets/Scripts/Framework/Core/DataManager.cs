using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Quavinix.Core;
using Quavinix;

namespace Quavinix
{
    /// <summary>
    /// Static facade over app config, device file storage, raw payload dispatch and scene loading.
    /// Most members need Initialize to have run first.
    /// </summary>
    public class DataManager : BaseManager<DataManager>
    {
        public static AppConfigModel AppConfigModel { get; protected set; }
        public static string DefaultBackendUrl
        {
            get
            {
                // These getters dereference AppConfigModel, so before Initialize or after
                // CustomDispose they throw NullReferenceException.
                return AppConfigModel.DefaultBackendUrl;
            }
        }
        public static string BackupBackendUrl
        {
            get
            {
                return AppConfigModel.BackupBackendUrl;
            }
        }
        public static string AuthorizationToken
        {
            get
            {
                return AppConfigModel.ServerAuthToken;
            }
        }
        public static int CodeMajorVersion
        {
            get
            {
                return AppConfigModel.CodeMajorVersion;
            }
        }
        public static int CodeMinorVersion
        {
			get
			{
                return AppConfigModel.CodeMinorVersion;
            }
        }
        public static int CodeBuildNumber
        {
			get
			{
                return AppConfigModel.CodeBuildNumber;
            }
        }

        /// <summary>
        /// Loads the initial configuration files and bundles the runtime will indefinately need.
        /// </summary>
        ///  <param name="serverConfig">The editor determined server config that should be used in the pre-runtime initialization.</param>
        ///  <param name="bundleConfig">The editor determined bundle config that should be used in the pre-runtime initialization.</param>
        public static void Initialize(EditorServerConfig serverConfig, EditorBundleConfig bundleConfig)
        {
            // Load the app cofiguration before the prerequisite bundles.
            var configPath = System.IO.Path.Combine(DEPLOYMENT_PATH, APP_CONFIG_NAME);
            // The config must load first, because the version log and CustomInitialize both read
            // AppConfigModel.
            AppConfigModel = DataManager.LoadJsonResource<AppConfigModel>(configPath);
            if (AppConfigModel == null)
            {
                throw new Exception("DataManager.Initialize: Application config not found: " + APP_CONFIG_NAME);
            }

            Log.Show(Log.DATA_MANAGER_CHANNEL, string.Format("[DataManager] Version {0}.{1}.{2} ", CodeMajorVersion, CodeMinorVersion, CodeBuildNumber));

            Instance.CustomInitialize();
        }

        /// <summary>
        /// Cleans up after the DataManager.
        /// </summary>
        protected override void CustomDispose()
        {
            // The handler registries are static and outlive the instance unless cleared here.
            AppConfigModel = null;
            _dataHandlerFunctions.Clear();
            _dataHandlerClasses.Clear();
        }


        /// <summary>
        /// Provides an extension point for any additional work the DataManager needs to do on initalize.
        /// </summary>
        ///
        protected virtual void CustomInitialize()
        {
        }

        public delegate void JsonRawDataHandler(IResponseData jsonPayload);

        private static Dictionary<string, JsonRawDataHandler> _dataHandlerFunctions = new Dictionary<string, JsonRawDataHandler>();
        private static Dictionary<string, IEndpointPayloadHandler> _dataHandlerClasses = new Dictionary<string, IEndpointPayloadHandler>();
        public static void RegisterRawDataHandler(string tag, JsonRawDataHandler handler)
        {
            // The first registration for a tag wins; later ones are ignored silently. Unregister
            // first to replace a handler.
            if (!_dataHandlerFunctions.ContainsKey(tag))
            {
                _dataHandlerFunctions.Add(tag, handler);
            }
        }

        public static void RegisterRawDataHandler(string tag, IEndpointPayloadHandler handler)
        {
            if (!_dataHandlerClasses.ContainsKey(tag))
            {
                _dataHandlerClasses.Add(tag, handler);
            }
        }

        public static void UnregisterRawDataHandler(string tag)
        {
            // A tag is removed from both registries, whichever kind registered it.
            if (_dataHandlerFunctions.ContainsKey(tag))
            {
                _dataHandlerFunctions.Remove(tag);
            }

            if (_dataHandlerClasses.ContainsKey(tag))
            {
                _dataHandlerClasses.Remove(tag);
            }
        }

        public static void ProcessRawData(IResponseData payload)
        {
            if (payload != null)
            {

                // A delegate handler takes precedence over a class handler for the same kind. Null
                // payloads and unknown kinds are dropped without notice.
                if (_dataHandlerFunctions.ContainsKey(payload.kind))
                {
                    _dataHandlerFunctions[payload.kind].Invoke(payload);
                }
                else if (_dataHandlerClasses.ContainsKey(payload.kind))
                {
                    _dataHandlerClasses[payload.kind].HandlePayload(payload);
                }
            }
        }

        protected static JsonSerializerSettings JSON_AUTO = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };


        // ----------------- LOADING FILES -----------------

        /// <summary>
        /// Will try and load a JSON file. Returns if the file did not exist or some read error occured.
        /// </summary>
        ///
        /// <param name="resourceRelativePath">The path relative to the resources folder where the target json file should be.</param>
        ///
        /// <returns>The deserialized object, or null if it is missing or corrupt and not required.</returns>
        public static K LoadJsonResource<K>(string resourceRelativePath, bool required = true) where K : class
        {
            // The path is relative to a Resources folder and has no extension. A non-text asset
            // also casts to null.
            var targetFile = Resources.Load(resourceRelativePath) as TextAsset;

            if (targetFile == null)
            {
                if (required)
                {
                    throw new Exception("DataManager.TryLoadJsonResource: Required Json Resource is missing: " + resourceRelativePath);
                }
                return null;
            }

            // TypeNameHandling.Auto honours "$type" entries when choosing the deserialized type.
            var targetObject = JsonConvert.DeserializeObject<K>(targetFile.text, JSON_AUTO);
            if (targetObject == null)
            {
                if (required)
                {
                    throw new Exception("DataManager.TryLoadJsonResource: Required Json Resource is corrupt: " + resourceRelativePath);
                }
                return null;
            }

            return targetObject;
        }

        /// <summary>
        /// Checks whether or not a file with a name exists somewhere contextual to the device.
        /// </summary>
        ///
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        ///
        /// <returns>True if the specified file name exists, otherwise false.</returns>
        public static bool DeviceFileExists(string fileNameWithExtension)
        {
            return File.Exists(GetFullDevicePath(fileNameWithExtension));
        }

        /// <summary>
        /// Will try and load a JSON file.
        /// </summary>
        ///
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        ///
        /// <returns>The deserialized object.</returns>
        public static K LoadJsonFromDevice<K>(string fileNameWithExtension) where K : class
        {
            string jsonText = null;
            // In encrypted mode the JSON is stored as a binary-serialized string, so the flag must
            // match the one used when the file was saved; a file written in one mode cannot be
            // read in the other.
            if (AppConfigModel.EncryptJsonOnDevice)
            {
                jsonText = LoadObjectFromDevice<string>(fileNameWithExtension);
                jsonText = Encryption.DecryptString(jsonText, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
            }
            else
            {
                // Collect the full path.
                var fullPath = GetFullDevicePath(fileNameWithExtension);
                // This throws FileNotFoundException when the file is absent; DeviceFileExists can
                // be checked first.
                jsonText = File.ReadAllText(fullPath);
            }

            var contextualObject = JsonConvert.DeserializeObject<K>(jsonText, JSON_AUTO);

            return contextualObject;
        }

        /// <summary>
        /// Is similar to LoadJsonFromDevice() but does not deserialize into JSON.
        /// </summary>
        ///
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        ///
        /// <returns>The deserialized object.</returns>
        public static K LoadObjectFromDevice<K>(string fileNameWithExtension) where K : class
        {
            // Collect the full path.
            var fullPath = GetFullDevicePath(fileNameWithExtension);

            // Open the file and deserialize it.
            var bf = new BinaryFormatter();
            // The binder rejects any type outside the allowed set, aborting the whole read.
            bf.Binder = new DeviceFileBinder(typeof(K));
            var file = File.Open(fullPath, FileMode.Open);
            K obj = (K)bf.Deserialize(file);
            // The stream is closed only after a successful deserialize.
            file.Close();

            return obj;
        }

        // ----------------- SAVING FILES -----------------

        /// <summary>
        /// Will serialize an object into JSON, or unencrypted in general based on Unity platform path assignments. If necessary, the contents can also be encrypted.
        /// </summary>
        ///
        /// <param name="jsonObject">The object to either save into JSON and serialize as is or encode an existing JSON object.</param>
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        public static void SaveJsonToDevice(object jsonObject, string fileNameWithExtension)
        {
            string jsonText = null;
            if (AppConfigModel.EncryptJsonOnDevice)
            {
                // The encrypted form is written compact, while the plain form below is indented
                // for readability.
                jsonText = JsonConvert.SerializeObject(jsonObject);
                jsonText = Encryption.EncryptString(jsonText, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
                SaveObjectToDevice(jsonText, fileNameWithExtension);
            }
            else
            {
                jsonText = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
                // Collect the full path.
                var fullPath = GetFullDevicePath(fileNameWithExtension);
                File.WriteAllText(fullPath, jsonText);
            }
        }

        /// <summary>
        /// Is similar to SaveJsonToDevice() but does not serialize into JSON.
        /// </summary>
        ///
        /// <param name="someObject">The object to either save into JSON and serialize as is or encode an existing JSON object.</param>
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        public static void SaveObjectToDevice(object someObject, string fileNameWithExtension)
        {
            // Collect the full path.
            var fullPath = GetFullDevicePath(fileNameWithExtension);

            // Ensure the directory exists. Sometimes it doesnt.
            if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
            {
                // Needed when the file name holds subfolders, e.g. "saves/slot1.dat".
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            }

            // Open the file and serialize the object.
            var bf = new BinaryFormatter();
            // FileMode.Create truncates an existing file, so the previous contents are replaced.
            var file = File.Open(fullPath, FileMode.Create);
            bf.Serialize(file, someObject);
            file.Close();
        }

        /// <summary>
        /// Gets rid of a saved file on device. Does not check for existance.
        /// </summary>
        ///
        /// <param name="fileNameWithExtension">The file name of the file that should be deleted, including the extension.</param>
        public static void DeleteFileFromDevice(string fileNameWithExtension)
        {
            // File.Delete does not throw for a missing file, but it throws
            // DirectoryNotFoundException if the folder is missing.
            File.Delete(GetFullDevicePath(fileNameWithExtension));
        }

        /// <summary>
        /// Loads a scene.
        /// </summary>
        ///
        /// <param name="name">The name of the scene file to load.</param>
        /// <param name="mode">Mode for loading scenes, wherein they should be either additive or the root scene.</param>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            SceneManager.LoadScene(name, mode);
        }

        /// <summary>
        /// Loads a scene asynchronously.
        /// </summary>
        ///
        /// <param name="name">The name of the scene file to load.</param>
        /// <param name="additive">True to load the scene as additive, otherwise false to load as a root scene.</param>
        /// <param name="completionCallback">Called when the scene has finished loading.</param>
        public static void LoadSceneAsync(string name, bool additive, Action completionCallback = null)
        {
            // true maps to Additive and false to Single, which replaces all loaded scenes.
            Instance.StartCoroutine(InternalLoadSceneAsync(name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single, completionCallback));
        }

        /// <summary>
        /// Used internally.
        /// </summary>
        ///
        /// <param name="name">The name of the scene file to load.</param>
        protected static IEnumerator InternalLoadSceneAsync(string name, LoadSceneMode mode, Action completionCallback = null)
        {
            Quavinix.Log.Show(Quavinix.Log.DATA_MANAGER_CHANNEL, "SCENE A >>> " + name);
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name, mode);
            Quavinix.Log.Show(Quavinix.Log.DATA_MANAGER_CHANNEL, "SCENE B >>> " + name);
            // Wait until the asynchronous scene fully loads
            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }

            Quavinix.Log.Show(Quavinix.Log.DATA_MANAGER_CHANNEL, "SCENE C >>> " + name);
        }

        /// <summary>
        /// Unloads a scene asynchronously.
        /// </summary>
        ///
        /// <param name="name">The name of the scene file to load.</param>
        /// <param name="completionCallback">Used when the scene file has an onload with a callback.</param>
        public static void UnloadSceneAsync(string name, Action completionCallback = null)
        {
            string sceneName = string.Empty;
            // Substring match taking the first hit, unlike AssetManager.UnloadSceneAsync, which
            // keeps the last.
            for (int c = 0; c < SceneManager.sceneCount; ++c)
            {
                Scene scene = SceneManager.GetSceneAt(c);
                if (scene.name.Contains(name))
                {
                    sceneName = scene.name;
                    break;
                }
            }

            // When the resolved scene is not loaded, the callback runs synchronously before this
            // method returns.
            if (!SceneManager.GetSceneByName(sceneName).isLoaded)
            {
                if (completionCallback != null)
                {
                    completionCallback();
                }
            }
            else
            {
                Instance.StartCoroutine(InternalUnloadSceneAsync(sceneName, completionCallback));
            }
        }

        /// <summary>
        /// Used internally.
        /// </summary>
        ///
        /// <param name="name">The name of the scene file to load.</param>
        /// <param name="completionCallback">Used when the scene file has an onload with a callback.</param>
        protected static IEnumerator InternalUnloadSceneAsync(string name, Action completionCallback = null)
        {
            AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(name);

            // Wait until the asynchronous scene fully loads
            while (!asyncUnload.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
        }

        /// <summary>
        /// Generates the absolute path to a file contextually relative to the device.
        /// </summary>
        ///
        /// <param name="fileNameWithExtension">The file name of the file that should be loaded, including the extension.</param>
        ///
        /// <returns>A string with the absolute path to the given file contextually relative to the device.</returns>
        public static string GetFullDevicePath(string fileNameWithExtension)
        {
            // All device files live under persistentDataPath, which survives app updates.
            var targetPath = Path.Combine(Application.persistentDataPath, fileNameWithExtension);

            return targetPath;
        }


        // ----------------- HELPERS -----------------
        private sealed class DeviceFileBinder : SerializationBinder
        {
            /// <summary>
            /// The type of K, which the binder always accepts along with its assembly.
            /// </summary>
            private readonly Type _rootType;

            public DeviceFileBinder(Type rootType)
            {
                _rootType = rootType;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unresolvable name yields null and is reported by the
                // exception below instead.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("DataManager: Unexpected type in device file: " + typeName);
                }
                return type;
            }

            private bool IsAllowed(Type type)
            {
                // The root type, primitives, enums, string, decimal and DateTime are always
                // accepted.
                if (type == _rootType || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                {
                    return true;
                }
                if (type.IsArray)
                {
                    // An array is allowed only when its element type is, checked recursively, e.g.
                    // int[][].
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    // Every generic argument must pass first; then the open definition is judged
                    // by assembly.
                    foreach (var arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                        {
                            return false;
                        }
                    }
                    type = type.GetGenericTypeDefinition();
                }
                var core = typeof(object).Assembly;
                if (type.Assembly == core)
                {
                    // From the core library only System.Collections.Generic passes, e.g. List<int>
                    // or Dictionary<string,int>.
                    return type.Namespace == "System.Collections.Generic";
                }
                // Anything else must come from K's assembly or from this assembly.
                return type.Assembly == _rootType.Assembly || type.Assembly == typeof(DataManager).Assembly;
            }
        }

        public const string APP_CONFIG_NAME = "AppConfig";
        public const string DEPLOYMENT_PATH = "Deployment";
    }
}
