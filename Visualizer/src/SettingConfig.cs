/*
 * Stores per-camera settings and a uuid-to-name pairing list as two XML files in a subfolder of
 * the user's roaming application data folder. Camera settings are keyed by their "camera_class"
 * entry. Saving replaces or appends one Camera element in cameraSetting.xml, and loading returns
 * every attribute of the first matching element. Pair settings are rewritten in full on each save
 * and read back as a dictionary. Each file has a cached XmlDocument in a static field: loads
 * always reread the file into it, while saves read the file only when the cache is still null.
 * Exceptions are swallowed, so callers get no signal of failure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace com.dormetro.windows.Visualizer
{
    public class SettingConfig
    {
        // How to / where to store configs

        public static void saveCameraConfig(Dictionary<string, string> configs)
        {
            // Without a camera_class entry there is no key to store under, so nothing is cached or
            // written.
            if(!configs.ContainsKey("camera_class"))
            {
                return;
            }
            var key = configs["camera_class"];

            // Stores the caller's dictionary object itself, so later changes the caller makes to
            // it are visible through this map.
            if (allCameraConfig.ContainsKey(key))
                allCameraConfig[key] = configs;
            else
                allCameraConfig.Add(key, configs);
            
            
            try
            {
                // CreateDirectory does nothing when the folder already exists; it ensures Save has
                // a folder to write into.
                Directory.CreateDirectory(roamingFolder + "\\DORMETRO\\Visualizer\\");
                try
                {
                    // Once a document is cached, later saves edit it without rereading the file.
                    if (cameraConfigXml == null)
                    {
                        cameraConfigXml = new XmlDocument();
                        cameraConfigXml.Load(cameraSettingFile);
                    }

                    
                }
                catch(Exception e)
                {
                    // A missing or unparsable file gives an empty document, so the next Save
                    // rebuilds the file from scratch.
                    cameraConfigXml = new XmlDocument();
                }

                XmlNode root;
                if(!cameraConfigXml.HasChildNodes)
                {
                    root = cameraConfigXml.CreateElement("camera_configs");
                    cameraConfigXml.AppendChild(root);
                }
                // Whatever the first child node is, it is treated as the root.
                root = cameraConfigXml.ChildNodes[0];

                bool found = false;
                XmlNode cameraNode = null;

                // On a match the loop stops with cameraNode on that element. With no match,
                // cameraNode may still hold the last Camera element scanned, which is why the
                // removal below also requires found.
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == "Camera")
                    {
                        cameraNode = node;

                        foreach (XmlAttribute att in cameraNode.Attributes)
                        {
                            if (att.Name == "camera_class" && att.Value == configs["camera_class"])
                            {
                                found = true;
                                break;
                            }
                        }
                        if(found)
                        {
                            cameraNode = node;
                            break;
                        }
                    }
                }
                if (found && cameraNode != null)
                {
                    // The element is removed and rebuilt rather than edited, so attributes missing
                    // from the new dictionary disappear. Example: old attributes camera_class=A,
                    // exposure=10, gain=2; saving {camera_class: A, exposure: 12} leaves only
                    // camera_class and exposure.
                    root.RemoveChild(cameraNode);
                }

                cameraNode = cameraConfigXml.CreateElement("Camera");
                root.AppendChild(cameraNode);

                foreach (var item in configs)
                {
                    XmlAttribute configsAttribute = cameraConfigXml.CreateAttribute(item.Key);
                    configsAttribute.Value = item.Value;
                    cameraNode.Attributes.SetNamedItem(configsAttribute);
                }

                // Any exception above skips this Save, leaving the file as it was.
                cameraConfigXml.Save(cameraSettingFile);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rereads the file and replaces the cached document, so a later saveCameraConfig builds on
        /// the current file. The result includes camera_class itself, and it is empty when there is
        /// no match or the file is missing or unreadable.
        /// </summary>
        public static Dictionary<string, string> loadCameraConfigInFile(string cameraClass)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            try
            {
                cameraConfigXml = new XmlDocument();
                cameraConfigXml.Load(cameraSettingFile);
                var root = cameraConfigXml.ChildNodes[0];
                foreach (XmlNode item in root.ChildNodes)
                {
                    if (item.Name == "Camera")
                    {
                        XmlNode node = item;
                        
                        bool found = false;

                        foreach (XmlAttribute att in node.Attributes)
                        {
                            if (att.Name == "camera_class" && att.Value == cameraClass)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            foreach (XmlAttribute att in node.Attributes)
                            {
                                dictionary.Add(att.Name, att.Value);
                            }
                            // Only the first Camera element with a matching camera_class is used.
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }
            return dictionary;
        }

        /// <summary>
        /// Each dictionary entry becomes one Camera element, with uuid set to the key and name set
        /// to the value. Example: {"u1":"Left","u2":"Right"} yields two Camera elements.
        /// </summary>
        public static void savePairConfigs(Dictionary<string, string> configs)
        {
            try
            {
                Directory.CreateDirectory(roamingFolder + "\\DORMETRO\\Visualizer\\");
                try
                {
                    if (pairConfigXml == null)
                    {
                        pairConfigXml = new XmlDocument();
                        pairConfigXml.Load(pairSettingFile);
                    }
                }
                catch(Exception ex)
                {
                    pairConfigXml = new XmlDocument();
                }



                XmlNode root;
                if (!pairConfigXml.HasChildNodes)
                {
                    root = pairConfigXml.CreateElement("pair_configs");
                    pairConfigXml.AppendChild(root);
                }
                root = pairConfigXml.ChildNodes[0];

                // Clears every earlier pair, so the file holds exactly the entries passed in this
                // call.
                root.RemoveAll();
                XmlNode cameraNode = null;
                foreach(var item in configs)
                {
                    cameraNode = pairConfigXml.CreateElement("Camera");
                    root.AppendChild(cameraNode);

                    XmlAttribute configsUUUID = pairConfigXml.CreateAttribute("uuid");
                    configsUUUID.Value = item.Key;
                    cameraNode.Attributes.SetNamedItem(configsUUUID);

                    XmlAttribute configsName = pairConfigXml.CreateAttribute("name");
                    configsName.Value = item.Value;
                    cameraNode.Attributes.SetNamedItem(configsName);

                }

                pairConfigXml.Save(pairSettingFile);
            }
            catch (Exception ex)
            {
                
            }
        }

        public static Dictionary<string,string> loadPairConfigs()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // If the file does not exist, the result is empty and the cached document is left
            // untouched.
            if (File.Exists(pairSettingFile))
            {
                try
                {
                    pairConfigXml = new XmlDocument();
                    pairConfigXml.Load(pairSettingFile);
                    var root = pairConfigXml.ChildNodes[0];
                    foreach (XmlNode item in root.ChildNodes)
                    {
                        if (item.Name == "Camera")
                        {
                            XmlNode node = item;

                            // A Camera element that lacks uuid or name gets an empty string for
                            // that part. If a uuid repeats, including two empty ones, Add throws
                            // and only the entries read before it are returned.
                            string uuid = "";
                            string name = "";
                            foreach (XmlAttribute att in node.Attributes)
                            {
                                if (att.Name == "uuid")
                                {
                                    uuid = att.Value;
                                }
                                if (att.Name == "name")
                                {
                                    name = att.Value;
                                }
                            }

                            dictionary.Add(uuid, name);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            return dictionary;
        }

        /// <summary>
        ///  internal property
        /// </summary>
        private static string roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// This path is in the same folder that both save methods create.
        /// </summary>
        private static string cameraSettingFile = roamingFolder + "\\DORMETRO\\Visualizer\\cameraSetting.xml";
        private static Dictionary<string, Dictionary<string, string>> allCameraConfig = new Dictionary<string, Dictionary<string, string>>();

        private static string pairSettingFile = roamingFolder + "\\DORMETRO\\Visualizer\\pairSetting.xml";

        /// <summary>
        /// Both fields stay null until the first load or save of their file.
        /// </summary>
        private static XmlDocument cameraConfigXml;
        private static XmlDocument pairConfigXml;
    }
}
