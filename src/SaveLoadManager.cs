using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

public class SaveLoadManager : MonoBehaviour
{
    private const byte SAVE_FORMAT_VERSION = 9;
    private const int HASH_LENGTH = 20;

	public int contextVersion = 0;
 public bool fullDebugMode = false;

    private SaveLoadContextManager _ctxManager;

    StringBuilder _logText = new StringBuilder(1024);

    public GameObject DebugCanvasPrefab;

    //This is the important ones, the rest is only for debugging
    GameObject _DebugCanvas;
    TextMeshProUGUI _outputLogText;
    InputField _inputField;

    bool _forceLogText = false;
    bool _forceStream = false;

    public bool useFileCompression = true;

    public float yieldTime = 0.033333335f;

    public void LoadGameState(string fileName)
    {
        if (fileName == string.Empty)
        {
            if (_inputField != null && _inputField.text != string.Empty)
            {
                //For loading from a inputfield for debugging purpouse
                IEnumerator it = LoadGameState(_inputField.text, null, false, float.PositiveInfinity);
                while (it.MoveNext()) { }
            }
            else
            {
                LogError("Missing file name! Load aborted.");
            }
        }
        else
        {
            IEnumerator it = LoadGameState(fileName, null, false, float.PositiveInfinity);
            while (it.MoveNext()) { }
        }
    }

    public SaveLoadContextManager.Header LoadGameStateHeader(string fileName)
    {
        SaveLoadContextManager.Header header = null;
        IEnumerator it = LoadGameState(fileName, x => { header = x; }, true, float.PositiveInfinity);
        while (it.MoveNext()) { }
        return header;
    }

    /// <summary>
    /// Load the saved gamedata
    /// </summary>
    /// <param name="fileName">File name to parse</param>
    public IEnumerator LoadGameState(string fileName, Action<SaveLoadContextManager.Header> OnHeaderRead, float yieldTimeOverride = -1.0f)
    {
        IEnumerator it = LoadGameState(fileName, OnHeaderRead, false, yieldTimeOverride);
        while (it.MoveNext())
            yield return it.Current;
    }
	IEnumerator LoadGameState(string fileName, Action<SaveLoadContextManager.Header> OnHeaderRead,bool headeronly,float yieldTimeOverride=-1.0f)
    {
        LoadFailed = false;

        float time = yieldTimeOverride;
        if (time < 0f)
            time = yieldTime;
        if (_outputLogText != null)
        {
            _logText.Length = 0;
            _outputLogText.text = string.Empty;
        }
        if (fullDebugMode)
            Log("Loadgame started");

        try
        {
            if (Deserialize(fileName, headeronly) == false)
            {
                LoadFailed = true;
            }
        }
        catch(Exception)
        {
            LoadFailed = true;
        }
        if (_ctxManager != null)
        {
            _ctxManager.SLM = this;
            _ctxManager.CTXState = SaveLoadContextManager.ECTXState.Loading;
            if (OnHeaderRead != null)
                OnHeaderRead(_ctxManager.GetHeader());
        }

        if (LoadFailed)
            yield break;

        if (!headeronly)
        {
            //Lets go through our loadList startring at the back
            IEnumerator it = null;
            try
            {
                it = _ctxManager.ConnectObjectsToLoad(time);
            }
            catch (Exception) { it = null; LoadFailed = true; }
            bool succeded = !LoadFailed && it != null;
            while (succeded)
            {
                try
                {
                    succeded = it.MoveNext();
                }
                catch (Exception)
                {
                    LoadFailed = true;
                    succeded = false;
                }
                if (succeded)
                {
                    yield return it.Current;
                }
            }
            if (LoadFailed)
                yield break;
        }

        if (fullDebugMode)
            Log("Load complete. Items: " + _ctxManager.ObjectCount);

        if (_outputLogText != null)
        {
            _DebugCanvas.SetActive(true);
            _outputLogText.text = _logText.ToString();
        }
    }

    /// <summary>
    /// Look for the next sibling in the savedatastream. 
    /// Assumes that the _ctxManager has the saved data from LoadGameState
    /// </summary>
    /// <param name="fileName">File name to parse</param>
    /// <param name="includeRawData">Include the loaded raw data somewhere in the parsed information</param>
    public bool ParseSaveGameData(string fileName, bool includeRawData = false)
    {

        _logText.Length = 0;

        if (!File.Exists(fileName))
        {
            return false;
        }

        _ctxManager = new SaveLoadContextManager();
        if(Deserialize(fileName, false)==false)
        {
            return false;
        }
        _ctxManager.SLM = this;
        _ctxManager.CTXState = SaveLoadContextManager.ECTXState.Loading;
        _ctxManager.OutputStats(includeRawData);
        return true;
    }

    /// <summary>
    /// Load the saved gamedata and output it as a debug readable text
    /// </summary>
    /// <param name="fileName">File name to parse</param>
    public void OutputSaveGameData(string fileName)
    {
        if (fileName == string.Empty)
        {
            if (_inputField != null && _inputField.text != string.Empty)
            {
                fileName = _inputField.text;
            }
            else
            {
                LogError("Missing file name! Load aborted.");
                return;
            }
        }

        if (_outputLogText != null)
        {
            _logText.Length = 0;
            _outputLogText.text = string.Empty;
        }
        else
            return;

        ParseSaveGameData(fileName);

        //Reveal the debug text output and write it
        _DebugCanvas.SetActive(true);
        _outputLogText.text = _logText.ToString();
    }

    /// <summary>
    /// Save the game state
    /// </summary>
    /// <param name="fileName">Savegame file name</param>
    public void SaveGameState(string fileName)
    {
        if (fileName == string.Empty)
        {
            if (_inputField != null && _inputField.text != string.Empty)
            {
                //For saving to a inputfield for debugging purpouse
                object[] pl = new object[] { "headerstring", 0 };
                IEnumerator it = SaveGameState(_inputField.text, pl, float.PositiveInfinity);
                while (it.MoveNext()) { }
            }
            else
            {
                LogError("Missing file name! Save aborted.");
            }
        }
        else
        {
            IEnumerator it = SaveGameState(fileName, null, float.PositiveInfinity);
            while (it.MoveNext()) { }
        }
    }
	public IEnumerator SaveGameState(string fileName, object[] headerParameters, float yieldTimeOverride=-1.0f)
    {
        float time = yieldTimeOverride;
        if (time < 0f)
            time = yieldTime;
        //We first clear all trace of previous savegame been loaded on awake
        if (_outputLogText != null)
        {
            _logText.Length = 0;
            _outputLogText.text = string.Empty;
        }

        //Optional logging 
        if (fullDebugMode)
            Log("Savegame started");

        //Looking for all the gameObject we need to save
        _ctxManager = new SaveLoadContextManager(new SaveLoadContextManager.Header(contextVersion, headerParameters));
        _ctxManager.SLM = this;             //can't do that in constructor since in its deserialization
        _ctxManager.CTXState = SaveLoadContextManager.ECTXState.Saving;
        _ctxManager.unik.Clear();
        List<string> roots = new List<string>();
        for (int k = 0; k < SceneManager.sceneCount; k++)
        {
            //Looping through all levels
            var rootObjects = SceneManager.GetSceneAt(k).GetRootGameObjects();
            roots.Clear();
            for (var i = 0; i < rootObjects.Length; i++)
            {
                //We go through all the game objects and fetch the information to be stored by ISaveLoad
                FetchSaveableObjects(rootObjects[i], -1);

                if(roots.Contains(rootObjects[i].name))
                {
                    LogError(string.Format("Duplicate root objects ({0}) in scene {1}!", rootObjects[i].name, SceneManager.GetSceneAt(k).name));
                    continue;
                }
                roots.Add(rootObjects[i].name);
            }
        }
        IEnumerator it = _ctxManager.SaveAddedContent(time);
        while (it.MoveNext())
        {
            yield return it.Current;

        }
        if (!Serialize(fileName))
            yield break;

        if (fullDebugMode)
            Log("Number of saved objects: " + _ctxManager.ObjectCount);

        if (_outputLogText != null)
        {
			//Reveal the debug text output and write it
            _DebugCanvas.SetActive(true);
            _outputLogText.text = _logText.ToString();
        }
    }

    /// <summary>
    /// Adds the ISaveLoad components of a game object and of all its children to the save context.
    /// </summary>
    /// <param name="go">Game object to collect from</param>
    /// <param name="parentContainerListIDX">Index of the parent's container list, -1 for root objects</param>
    private void FetchSaveableObjects(GameObject go, int parentContainerListIDX)
    {
        //Get the ISaveLoad components for this transform
        componentsWithInterface = go.GetComponents<ISaveLoad>();
        if (componentsWithInterface.Length > 0)
        {
            int numSiblings;
            if (go.transform.parent != null) numSiblings = go.transform.parent.childCount;
            else numSiblings = go.scene.rootCount;
            _ctxManager.checkContainerIDXList.Add(new int[componentsWithInterface.Length]);
            siblingContainerListIDX = _ctxManager.checkContainerIDXList.Count - 1;
            siblingArray = _ctxManager.checkContainerIDXList[siblingContainerListIDX];
            //Each ISaveLoad instance is wrapped
            for (int i = 0; i < componentsWithInterface.Length; i++)
            {
                currentContainerIDX = _ctxManager.AddObjectToSave(componentsWithInterface[i], numSiblings, parentContainerListIDX, siblingContainerListIDX);
                //The current container is added to a list of siblings.
                siblingArray[i] = currentContainerIDX;
            }
            //The current container is the parent for children
            parentContainerListIDX = siblingContainerListIDX;
        }

        //Children is processed after its parents            
        for (int i = 0; i < go.transform.childCount; i++)
        {
            FetchSaveableObjects(go.transform.GetChild(i).gameObject, parentContainerListIDX);
        }
    }

    int currentContainerIDX;
    int siblingContainerListIDX;
    int[] siblingArray;
    ISaveLoad[] componentsWithInterface;

    /// <summary>
    /// Update the header of a specified savegame without loading its content
    /// </summary>
    /// <param name="fileName">Savegame file name</param>
    /// <param name="headerParameters">Parameters added to the header</param>
    /// <returns>True/False if operation was succesful</returns>
    public bool SaveGameUpdateHeader(string fileName, object[] headerParameters)
    {
        if (_outputLogText != null)
        {
            _logText.Length = 0;
            _outputLogText.text = string.Empty;
        }

        if (fullDebugMode)
            Log("Savegame header update started");
        if (Deserialize(fileName, false) == false)
        {
            return false;
        }

        _ctxManager.SLM = this;
        _ctxManager.CTXState = SaveLoadContextManager.ECTXState.Saving;
        _ctxManager.SetHeaderParameters(headerParameters);
        if (!Serialize(fileName))
            return false;

        if (fullDebugMode)
            Log("Header updated!");

        if (_outputLogText != null)
        {
			//Reveal the debug text output and write it
            _DebugCanvas.SetActive(true);
            _outputLogText.text = _logText.ToString();
        }
        return true;
    }

    private bool Serialize(string fileName)
    {
        try
        {
            //We save the save file as a memory stream so no change is made to the save if the serialize should fail
            MemoryStream ms = new MemoryStream();
            stream = null;

            ms.WriteByte(SAVE_FORMAT_VERSION);

            //Reserve room for the hash
            long posHash = ms.Position;
            byte[] hash = new byte[HASH_LENGTH];
            ms.Write(hash, 0, hash.Length);
            long posHashStart = ms.Position;
            //Write the uncompressed header length
            long posLen = ms.Position;
            byte[] lenArray = BitConverter.GetBytes(0);
            ms.Write(lenArray, 0, lenArray.Length);

            //serialize the list
            long uncompStart = ms.Position;
            _ctxManager.SerializeHeader(ms);
            int uncompLen = (int)(ms.Length - uncompStart);

            //and serialize whatever was saved in the current context
            //But put it in a MemoryStream first so we can count its length
            MemoryStream msSaveLoadItem = new MemoryStream();
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(msSaveLoadItem, _ctxManager);
            if(useFileCompression)
            {
                //And compress it
                var array = CLZF2.Compress(msSaveLoadItem.ToArray());
                //And copy it to the stream output the save content
                ms.Write(array, 0, array.Length);
                if (fullDebugMode)
                    Debug.Log(string.Format("SaveGame file compressed: {0}->{1}", msSaveLoadItem.Length, array.Length));

            }
            else
            {
                //copy to the stream without compression
                msSaveLoadItem.Seek(0, SeekOrigin.Begin);
                msSaveLoadItem.WriteTo(ms);
            }

            ms.Seek(posLen, SeekOrigin.Begin);
            lenArray = BitConverter.GetBytes(uncompLen);
            ms.Write(lenArray, 0, lenArray.Length);

            //setting up the hash
            hash = ComputeHash(ms, posHashStart);
            ms.Seek(posHash, SeekOrigin.Begin);
            ms.Write(hash, 0, hash.Length);

            //And finally we write the memory stream to file
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                ms.Seek(0, SeekOrigin.Begin);
                ms.WriteTo(fileStream);
            }
            if (forceStream)
                stream = ms;

            //We're done here
            return true;
        }
        catch (Exception e)
        {
            //Will only happen here if the serialization fails
            LogError(string.Format("Save to {0} failed: {1}", fileName, e));
            return false;
        }

    }

    private bool Deserialize(string fileName, bool headeronly)
    {
        try
        {
            stream = null;
            _ctxManager = null;
            MemoryStream ms;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                if(fileStream.Length <= 0)
                    throw new Exception("Empty file");

                int file_format = fileStream.ReadByte();
                if(file_format < 0)
                    throw new Exception("Missing file identifier");

                byte ffmt = (byte)file_format;
                // Old Savegame
                if (ffmt == 8)
                {
                    _ctxManager = new SaveLoadContextManager(new SaveLoadContextManager.Header(0, new object[] { }));
                    return false;
                }
                // New Savegame
                else if (ffmt == SAVE_FORMAT_VERSION)
                {
					//Read the hash
					ms = new MemoryStream();
					ms.WriteByte(ffmt);
					byte[] hash = new byte[HASH_LENGTH];
					fileStream.Read(hash, 0, hash.Length);
					ms.Write(hash, 0, hash.Length);
                    long posHash = ms.Position;

					//And the length of serialized data
					byte[] lenArray = new byte[sizeof(Int32)];
					fileStream.Read(lenArray, 0, lenArray.Length);
					Int32 uncompLen = BitConverter.ToInt32(lenArray,0);
					if(uncompLen <= 0)
                    {
						throw new Exception("Invalid header length");
                    }

                    //and copy it over to the new file stream
                    ms.Write(lenArray, 0, lenArray.Length);

                    //Then we save the entire content of the file to a byte array so we can read it
                    byte[] byteArray = new byte[uncompLen];
					fileStream.Read(byteArray, 0, byteArray.Length);

                    //Save off and deserialize the header so we can verify its integrity
                    IFormatter headerFormatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.All)) { Binder = new SaveGameBinder() };
                    var header = (SaveLoadContextManager.Header)headerFormatter.Deserialize(new MemoryStream(byteArray));

                    //Continue to save it for later
                    ms.Write(byteArray, 0, byteArray.Length);

					if(headeronly)
					{
                        _ctxManager = new SaveLoadContextManager(header);
					}
					else
					{
						//And finally the actual savegame
						//First
						//write all the remaining data
						byteArray = new byte[fileStream.Length-fileStream.Position];
						fileStream.Read(byteArray, 0, byteArray.Length);
                        //and copy it
                        ms.Write(byteArray, 0, byteArray.Length);
                        //then we verify the hash
                        byte[] shash = ComputeHash(ms, posHash);
                        if (!hash.SequenceEqual(shash))
                        {
                            throw new Exception("Invalid content");
                        }

                        //All is verified, we continue

						//And decompress
                        if (useFileCompression)
                            byteArray = CLZF2.Decompress(byteArray);

						//Second
						//create a file stream that can be deserialized
						MemoryStream ms2 = new MemoryStream(byteArray);
						//and the lock this file stream to the context list
                        IFormatter formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.All, header)) { Binder = new SaveGameBinder() };
                        //And finally deserialize it into a _ctxManager
                        _ctxManager = (SaveLoadContextManager)formatter.Deserialize(ms2);
					}
                }
                else // Or
                {
                    throw new Exception("Invalid file identifier");
                }
            }
            if (forceStream)
                stream = ms;
            return true;
        }
        catch (Exception)
        {
            _ctxManager = null;
            return false;
        }

    }

    byte[] ComputeHash(MemoryStream stream, long offsetBegin = 0)
    {
        var noise = Encoding.ASCII.GetBytes("Nothing to see here!");
        using (HashAlgorithm algorithm = SHA1.Create())
        {
            long pos = stream.Position;
            long length = stream.Length;
            stream.Seek(0, SeekOrigin.End);
            stream.Write(noise, 0, noise.Length);
            stream.Seek(offsetBegin, SeekOrigin.Begin);
            byte[] hash = algorithm.ComputeHash(stream);
            stream.SetLength(length);
            stream.Seek(pos, SeekOrigin.Begin);
            return hash;
        }
    }

    /// <summary>
    /// Binds only the three types a savegame is written with; every saved value is kept in them as
    /// a string or a number. A file that names any other type is refused before anything is built.
    /// </summary>
    class SaveGameBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != typeof(SaveLoadContextManager) && type != typeof(SaveLoadContextManager.Header) && type != typeof(OC))
                throw new SerializationException("Type not allowed in a savegame: " + typeName);
            return type;
        }
    }
    public float LoadingProgress
    {
        get { return _ctxManager == null ? 0.0f : _ctxManager.LoadingProgress; }
    }
    public float SavingProgress { get { return _ctxManager == null? 0.0f : _ctxManager.SavingProgress; } }

    public bool LoadFailed { get; private set; }
    public string logText { get { return _logText.ToString(); } }
    public bool forceLogText
    {
        get { return _forceLogText; }
        set
        {
            if(_forceLogText != value)
            {
                _logText.Length = 0;
                _forceLogText = value;
            }
        }
    }
    public MemoryStream stream
    {
        get;set;
    }
    public bool forceStream
    {
        get { return _forceStream; }
        set
        {
            if(_forceStream != value)
            {
                stream = new MemoryStream();
                _forceStream = value;
            }
        }
    }

    public void Awake()
    {
        //Instantiate the debug readout canvas prefab
        if (DebugCanvasPrefab != null)
        {
            _DebugCanvas = Instantiate(DebugCanvasPrefab) as GameObject;
            _outputLogText = _DebugCanvas.GetComponentInChildren<TextMeshProUGUI>();
            _inputField = _DebugCanvas.GetComponentInChildren<InputField>();

            //Optional special thing's done in the Awake state.
            Button[] buttons = _DebugCanvas.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].gameObject.name == "ButtonSave")
                {
                    buttons[i].onClick.AddListener(() => SaveGameState(string.Empty));
                }
                else if (buttons[i].gameObject.name == "ButtonLoad")
                {
                    buttons[i].onClick.AddListener(() => LoadGameState(string.Empty));
                }
                else if (buttons[i].gameObject.name == "ButtonReadSave")
                {
                    buttons[i].onClick.AddListener(() => OutputSaveGameData(string.Empty));
                }
                else if (buttons[i].gameObject.name == "ButtonHide")
                {
                    buttons[i].onClick.AddListener(() => CloseLogger());
                }
            }
            DontDestroyOnLoad(_DebugCanvas);
        }
    }

    public void CloseLogger()
    {
        if (_DebugCanvas != null)
            _DebugCanvas.SetActive(false);
    }

    #region Logging
    public void LogError(string message, object context=null)
    {
        if (forceLogText || (fullDebugMode && _outputLogText != null))
        {
            _logText.Append(string.Format("<color=red>{0}</color>\r\n", message));
        }
        if (message != string.Empty)
            Debug.LogError(message, context as UnityEngine.Object);
    }
    public void LogWarning(string message)
    {
        if (forceLogText || (fullDebugMode && _outputLogText != null))
        {
            _logText.Append(string.Format("<color=yellow>{0}</color>\r\n", message));
        }
        if (message != string.Empty)
            Debug.LogWarning(message);
    }
    /// <summary>
    /// Write line in the SaveLoad debugger log if active, or writes it in Debug.Log
    /// </summary>
    /// <param name="message">Message to write</param>
    public void Log(string message)
    {
        if (forceLogText || (fullDebugMode && _outputLogText != null))
        {
            _logText.Append(string.Format("{0}\r\n", message));
        }
        if (fullDebugMode && _outputLogText == null && message!=string.Empty)
            Debug.Log(message);
    }
    #endregion

    #region Components and prefab links
    /// <summary>
    /// Returns the component of the given type on the transform's game object, adding one when
    /// it has none; null for a missing transform or a type that is not a component.
    /// </summary>
    public static object GetSaveAndLoadMonoInterface(Transform transform, Type type)
    {
        return transform != null ? GetSaveAndLoadMonoInterface(transform.gameObject, type) : null;
    }

    /// <summary>
    /// Returns the component of the given type on the game object, adding one when it has none;
    /// null for a missing game object or a type that is not a component.
    /// </summary>
    public static object GetSaveAndLoadMonoInterface(GameObject go, Type type)
    {
        if (go == null || type == null || !typeof(Component).IsAssignableFrom(type))
        {
            return null;
        }
        Component component = go.GetComponent(type);
        if (component == null && !type.IsAbstract)
        {
            component = go.AddComponent(type);
        }
        return component;
    }

    static Dictionary<string, UnityEngine.Object> _prefabLinks = new Dictionary<string, UnityEngine.Object>();

    /// <summary>
    /// Links an asset (a prefab, or a component of one) under a link string and returns the link,
    /// which CreateLinkToPrefab(string) turns back into the asset; null for anything that is not
    /// an engine object.
    /// </summary>
    public static string CreateLinkToPrefab(object asset)
    {
        UnityEngine.Object unityObject = asset as UnityEngine.Object;
        if (unityObject == null)
        {
            return null;
        }
        string link = unityObject.GetType().FullName + "~" + unityObject.name;
        _prefabLinks[link] = unityObject;
        return link;
    }

    /// <summary>
    /// Returns the asset of a link string: an asset linked earlier, or the resource of that path
    /// (the link's name part). Null when there is none.
    /// </summary>
    public static object CreateLinkToPrefab(string link)
    {
        if (string.IsNullOrEmpty(link))
        {
            return null;
        }
        UnityEngine.Object linked;
        if (_prefabLinks.TryGetValue(link, out linked) && linked != null)
        {
            return linked;
        }
        int separator = link.IndexOf('~');
        string path = separator < 0 ? link : link.Substring(separator + 1);
        Type type = separator < 0 ? null : Type.GetType(link.Substring(0, separator));
        UnityEngine.Object loaded = type != null && typeof(UnityEngine.Object).IsAssignableFrom(type) ? Resources.Load(path, type) : Resources.Load(path);
        return loaded;
    }
    #endregion
}
