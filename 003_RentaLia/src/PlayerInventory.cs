using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using SecPlayerPrefs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Player inventory handler
/// </summary>
[System.Serializable]
public class PlayerInventory : ItemInventory
{
    /// <summary>
    /// Saved as "version". LoadInventory compares the loaded value with "1" and with this field to
    /// decide whether to run the 1-&gt;2 migration.
    /// </summary>
    private static readonly string currentSaveVersion = "2";

    /// <summary>
    /// Returns the singleton PlayerInventory
    /// </summary>
    public static PlayerInventory Instance
    {
        get
        {
            // Resolved lazily so it works before this object's Awake runs. Awake then sets the
            // field unconditionally.
            if (instance == null)
            {
                instance = FindObjectOfType<PlayerInventory>();
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The order matters. LoadInventory resolves item IDs through DataManager, so DataManager must
    /// be ready first. The requirement check runs after loading so FindItem sees the restored
    /// items. IsReadyToUse turns true only after both steps finish.
    /// </summary>
    IEnumerator Start()
    {
        // wait for the DataManager to fill in all our owned unique ids
        while (!DataManager.Instance.IsReady)
            yield return null;
        // wait for the inventory to be loaded, this will perform all post inventoy load logic, and push our requirements into toth the existing pool and the pool to be created
        LoadInventory(this);
        yield return StartCoroutine(CheckInventoryItemRequirements());
        IsReadyToUse = true;
    }


    // Both save only an inventory that has been loaded, so an unloaded one never overwrites the
    // stored save.
    void OnApplicationQuit()
    {
        if (hasInventoryBeenLoaded)
            SaveInventory();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app goes into the background, not when it resumes.
        if (pauseStatus && hasInventoryBeenLoaded)
            SaveInventory();
    }
    
    private class SaveableInfo
    {
        public Component c;
        public List<FieldInfo> fields = new List<FieldInfo>();
    }

    /// <summary>
    /// Collects the public instance fields marked InventorySaveable on each MonoBehaviour. A
    /// component gets an entry only if it has at least one such field. Loading matches entries by
    /// component type and field name, so renaming a field stops its old saved value from being
    /// restored.
    /// </summary>
    private static List<SaveableInfo> GetSaveableComponentFields(GameObject go)
    {
        List<SaveableInfo> ret = new List<SaveableInfo>();
        MonoBehaviour[] components = go.GetComponents<MonoBehaviour>();
        foreach (var component in components)
        {
            Type t = component.GetType();
            SaveableInfo saveableInfo = null;
            FieldInfo[] fields = t.GetFields();
            foreach (var field in fields)
            {
                foreach (var attribute in field.GetCustomAttributes(true))
                {
                    if (attribute is InventorySaveable)
                    {
                        if (saveableInfo == null)
                        {
                            saveableInfo = new SaveableInfo();
                            saveableInfo.c = component;
                        }
                        saveableInfo.fields.Add(field);
                        break;
                    }
                }
            }
            if (saveableInfo != null)
                ret.Add(saveableInfo);
        }
        return ret;
    }

    public bool hasInventoryBeenLoaded = false;
    private static PlayerInventory instance;
    /// <summary>
    /// variable use to tell external items whether the inventory is loaded dont have to use this, but can if you wish to delay things until the inventory is loaded
    /// </summary>
    public bool IsReadyToUse = false;

    #region Persistence
    public static bool HasInventorySaveData()
    {
        return SecPlayerPrefs.SecurePlayerPrefs.HasKey("PlayerInventory");
    }
    public static void ClearSaveData() {
        SecPlayerPrefs.SecurePlayerPrefs.DeleteKey("PlayerInventory");
    }
    #endregion
    #region RemoteSaveLoad
    /// <summary>
    /// Restore the player inventory
    /// </summary>
    /// <param name="json"></param>
    /// <param name="loading">set this to true to load the json automatically</param>
    /// <returns></returns>
    public IEnumerator RestoreInventory(string json, bool loading)
    {

        // Passing null or empty deletes the save, so the next LoadInventory falls back to the
        // default empty inventory.
        if (string.IsNullOrEmpty(json))
        {
            SecurePlayerPrefs.DeleteKey("PlayerInventory");
        }
        else
            SecurePlayerPrefs.SetString("PlayerInventory", json);
        SecurePlayerPrefs.Save();
        if (loading)
        {
            LoadInventory(this);
            yield return StartCoroutine(CheckInventoryItemRequirements());
        }
    }
    #endregion

    /// <summary>
    /// cheat that gives the player every item in the game once
    /// </summary>
    public void CheatGiveEveryItemEver()
    {
        foreach (var ident in DataManager.Instance.GetIDsByType<PlayerInventoryItemType>())
        {
            PlayerInventoryItemType pit = DataManager.Instance.LoadObjectSYNC<PlayerInventoryItemType>(ident);
            AddItem(pit, 1);
        }
    }
    /// <summary>
    /// Save the inventory
    /// </summary>
    public void SaveInventory()
    {
        Debug.Log("PlayerInventory Save");
        StringBuilder sb = new StringBuilder();
        SaveInventory(sb);
        SecurePlayerPrefs.SetString("PlayerInventory", sb.ToString());
        SecurePlayerPrefs.Save();
    }

    /// <summary>
    /// Writes {version, items:[{amount, ID, components:[{class, data:{field: value}}]}]}. Items
    /// that are null or have no ItemType are skipped.
    /// </summary>
    public void SaveInventory(StringBuilder json)
    {
        using (JsonWriter jw = new JsonTextWriter(new StringWriter(json)))
        {
            jw.Formatting = Formatting.Indented;
            jw.WriteStartObject();
            jw.WritePropertyName("version");
            jw.WriteValue(currentSaveVersion);
            jw.WritePropertyName("items");
            jw.WriteStartArray();
            foreach (var item in Items)
            {
                if (item == null)
                    continue;
                if (item.ItemType == null)
                    continue;
                // call anything listening for save changes in one easy spot
                item.ItemType.SendMessage("OnInventoryPreSave", SendMessageOptions.DontRequireReceiver);
                jw.WriteStartObject();
                jw.WritePropertyName("amount");
                jw.WriteValue(item.Amount);
                jw.WritePropertyName("ID");
                // Every saved item type needs a UniqueID component. Without one, this line throws.
                jw.WriteValue(item.ItemType.GetComponent<UniqueID>().ID);
                // get the saveable components
                List<SaveableInfo> saveableComponents = GetSaveableComponentFields(item.ItemType.gameObject);
                if (saveableComponents.Count > 0)
                {
                    jw.WritePropertyName("components");
                    jw.WriteStartArray();
                    foreach (var sci in saveableComponents)
                    {
                        jw.WriteStartObject();
                        jw.WritePropertyName("class");
                        // Only the short type name is stored. Loading looks the component up by
                        // this name with GetComponent(string).
                        jw.WriteValue(sci.c.GetType().Name);
                        jw.WritePropertyName("data");
                        jw.WriteStartObject();
                        foreach (var field in sci.fields)
                        {
                            jw.WritePropertyName(field.Name);
                            object val = field.GetValue(sci.c);
                            // Each value is serialized on its own and written raw, so any type
                            // JsonConvert handles can be stored.
                            jw.WriteRawValue(JsonConvert.SerializeObject(val));
                        }
                        jw.WriteEndObject();
                        jw.WriteEndObject();
                    }
                    jw.WriteEnd();
                }
                jw.WriteEndObject();
            }
            jw.WriteEnd();
            jw.WriteEndObject();
        }
    }

    /// <summary>
    /// Loads the inventory from the save file
    /// </summary>
    /// <param name="inventory">cant use this, need to use PlayerInventory.Instance everywhere</param>
    public void LoadInventory(PlayerInventory inventory, string json)
    {
        // Any exception is logged and swallowed, and hasInventoryBeenLoaded is set only when the
        // load succeeds. If the failure happens before the Items.Clear below, the previous items
        // are kept.
        try
        {
            List<PlayerInventoryItem> tempItems = new List<PlayerInventoryItem>();
            JToken data = JToken.Parse(json);
            string saveVersion = data["version"].ToString();
        
            // load items
            foreach (var item in data["items"])
            {
                int amount = item["amount"].ToObject<int>();
                UnityEngine.Object res = DataManager.Instance.LoadObjectSYNC(new UniqueIDRef() { ID = item["ID"].ToString() }, false);
                GameObject prefab = res as GameObject;
                // Saved entries whose ID no longer resolves to a GameObject are dropped without a
                // log message.
                if (prefab)
                {
                    // Each loaded item is a new instance under this object, so restored field
                    // values land on the instance and not on the prefab.
                    GameObject obj = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                    obj.transform.parent = this.transform;
                    List<SaveableInfo> saveableComponents = GetSaveableComponentFields(obj);
                    // load any component data other than the inventory related
                    if (item["components"] != null)
                    {
                        foreach (var component in item["components"].Children())
                        {
                            string type = component["class"].ToString();
                            Component sendComponent = obj.GetComponent(type);
                            if (sendComponent)
                            {
                                // A saved property with no matching saveable field is ignored. A
                                // matching one is converted to the field's declared type.
                                foreach (JProperty prop in component["data"].Children<JProperty>())
                                {
                                    foreach (var sci in saveableComponents)
                                    {
                                        if (sci.c.GetType() == sendComponent.GetType())
                                        {
                                            foreach (var field in sci.fields)
                                            {
                                                if (field.Name == prop.Name)
                                                {
                                                    field.SetValue(sendComponent, prop.Value.ToObject(field.FieldType));
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tempItems.Add(new PlayerInventoryItem() { Amount = amount, ItemType = obj });
                }
            }

            // the replaced items go, with their instances
            foreach (var oldItem in inventory.Items)
            {
                Destroy(oldItem.ItemType);
            }
            inventory.Items.Clear();
            inventory.ID2Item.Clear();

            // Version-1 saves drop every level and chapter item and delete obsolete preference
            // keys.
            if (saveVersion == "1" && PlayerInventory.currentSaveVersion == "2") {
                Debug.Log("SPECIAL SAVE STATE TRANSITION version 1->2");
                // Iterates backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for(int i = tempItems.Count - 1; i >= 0; i--) {
                    PlayerInventoryItem item = tempItems[i];
                    bool cleanMeOut = false;
                    // gotta remove levels
                    if (item.ItemType.GetComponent<LevelSerializer.SavedLevelStates>()) {
                        cleanMeOut = true;
                    }
                    if (item.ItemType.GetComponent<LevelDataObject>()) {
                        cleanMeOut = true;
                    }

                    // remove chapter
                    if (item.ItemType.GetComponent<Chapter>()) {
                        cleanMeOut = true;
                    }
                    if (cleanMeOut) {
                        tempItems.RemoveAt(i);
                        Destroy(item.ItemType);
                    }
                }
                // remove old prefs
                SecurePlayerPrefs.DeleteKey("IntroStoryWatched");
                SecurePlayerPrefs.DeleteKey("EvicModeUnlocked_event");
                SecurePlayerPrefs.DeleteKey("CurrentLevel");
            }

            // populate inventory
            inventory.Items.AddRange(tempItems);

            foreach (PlayerInventoryItem invItem in tempItems)
            {
                // Dictionary.Add throws on a duplicate ID. The catch below then handles it, which
                // leaves the map partly filled, sends no post-load messages and leaves the
                // inventory not loaded.
                inventory.ID2Item.Add(invItem.ItemType.GetComponent<UniqueID>().ID, invItem);
            }

            foreach (PlayerInventoryItem invenItem in tempItems)
            {
                // Sent only after ID2Item is complete, so a receiver can look up other items.
                invenItem.ItemType.SendMessage("OnInventoryItemPostLoad", SendMessageOptions.DontRequireReceiver);
            }
            hasInventoryBeenLoaded = true;
        }
        catch (Exception e)
        {
            Debug.Log("Exception loading inventory " + e.ToString() + " stack=\n" + e.StackTrace);
        }
    }

    public void LoadInventory(PlayerInventory inventory)
    {
        // The default when no save exists: the current version and no items.
        string json = SecPlayerPrefs.SecurePlayerPrefs.GetString("PlayerInventory", "{ \"version\" : " + PlayerInventory.currentSaveVersion + ", \"items\" : [] }");
        LoadInventory(inventory, json);
    }

    /// <summary>
    /// Runs for every known item type. An item the player lacks is granted when its acquisition
    /// requirements are met, which lets content be awarded retroactively. An item the player holds
    /// is removed when its forfeit requirements are met. Items that fail to load are logged and
    /// skipped.
    /// </summary>
    public IEnumerator CheckInventoryItemRequirements()
    {
        // starts loading all required DLC
        List<UniqueIDRef> ids = DataManager.Instance.GetIDsByType<PlayerInventoryItemType>();
        foreach (UniqueIDRef id in ids)
        {
            PlayerInventoryItem inventoryItem = PlayerInventory.Instance.FindItem(id);
            if (inventoryItem == null)
            {
                // if the item is not currently in the inventory, check that it met all of the conditions to gain the item. this will be used to grant retro active content i.e. levels beaten before big bag was done
                DataManager.LoadObjectRequest request = DataManager.Instance.LoadObject(id, true);
                if (request == null)
                {
                    Debug.LogError("Error loading inventory item id=" + id);
                    continue;
                }
                if (request.keepWaiting)
                {
                    // Yields only while the load request is still pending. Already-loaded objects
                    // continue without waiting a frame.
                    yield return request;
                }
                GameObject obj = request.Obj as GameObject;
                if (obj == null)
                {
                    Debug.LogError("Error loading inventory item game object id=" + id);
                    continue;
                }


                InventoryItemRequirements invItemReq = obj.GetComponent<InventoryItemRequirements>();
                if (invItemReq != null && invItemReq.AcqusitionRequirementsMet())
                {
                    PlayerInventory.Instance.AddItem(obj, invItemReq.amountGained);
                }
            }
            else
            {
                // conditions for abandoning content i.e. enough money has been raised for a level so skip that level
                InventoryItemRequirements invItemReq = inventoryItem.ItemType.GetComponent<InventoryItemRequirements>();
                if (invItemReq != null && invItemReq.ForfeitRequirementsMet())
                {
                    // Removes the entire held amount, not a single unit.
                    PlayerInventory.Instance.RemoveItem(inventoryItem.ItemType, inventoryItem.Amount);
                }
            }
        }

        yield break;
    }
}
