/*
 * Loads and saves one encrypted save file through XNA storage. The last constructed instance is
 * reachable through Get. After Setup provides the type, callback and player, Update does the work:
 * it shows the device selector until a device is chosen, loads once, then writes whatever Save
 * queued. A file holds the object serialized to XML, that XML encrypted with RijndaelSimple, and
 * the resulting string serialized to XML again. The static Save overloads write the same format
 * straight to a path.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text;

using velralix;

namespace velralix
{
    public class fgSave : fgLib
    {
        private const string Filename = "save.sav";
        private PlayerIndex _player_index;
        private static fgSave _this = null;

        public static fgSave Get { get { return _this; } }
        private bool _b_loaded = false;
        public bool Loaded { get { return _b_loaded; } }

        private object _data_to_save = null;
        

        private Type _type_to_save = null;
        private LoadedCbk _loaded_cbk = null;

        private bool _b_device_opening = false;
        private StorageDevice _storage_device;

        public string DeviceRemovedTitle = "_device removed";
        public string DeviceRemovedText = "_device removed text";
        public List<string> DeviceRemovedButtons = new List<string>();

        /// <summary>
        /// The key fields are static, so each construction changes them for every instance. A file
        /// only decrypts when the same number of instances has been built as when it was written.
        /// </summary>
        public fgSave(int uo) : base(uo) 
        {
            _this = this;
            pp += "<PASSPHRASE_SUFFIX>";
            pepper += "<SALT_SUFFIX>";
            iter++;
        }

        /// <summary>
        /// Update does nothing until this has been called (see IsSetup).
        /// </summary>
        public void Setup(Type save_type, LoadedCbk cbk, PlayerIndex pi)
        {
            _type_to_save = save_type;
            _loaded_cbk = cbk;
            _player_index = pi;
        }
        
        public bool IsSetup { get { return _type_to_save != null; } }
        
        /// <summary>
        /// Starts the device selector asynchronously and returns true while it is pending. Returns
        /// false if starting it throws.
        /// </summary>
        private bool _OpenStorageSelector()
        {
            try
            {
                _b_device_opening = true;
                StorageDevice.BeginShowSelector(StorageSelectedCbk, null);
            } 
            catch (Exception)
            {
                _b_device_opening = false;
                return false;
            }

            return _b_device_opening;
        }

        /// <summary>
        /// ENCRYPTION_STUFF
        /// </summary>
        private static string  pp = "<PASSPHRASE>";
        private static string pepper = "<SALT>";
        private static int iter = 1;
        private static string vec = "<INIT_VECTOR_16CH>";

        /// <summary>
        /// Stops early once loading is done and nothing is queued.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_b_loaded && _data_to_save == null)
                return;

            if (_loaded_cbk == null || _type_to_save == null)
                return;

            if (_storage_device == null)
            {
                // StorageSelectedCbk sets the device later.
                _OpenStorageSelector();
            }
            else
            {
                if (!_b_loaded)
                {
                    // Runs once: Load marks the game as loaded even if it fails. If the device is
                    // disconnected, the callback is not called at all.
                    Load();
                }

                if (_data_to_save != null)
                {
                    try
                    {
                        IAsyncResult result = _storage_device.BeginOpenContainer(fgGame.Get.GetName(), null, null);
                        // Blocks the calling thread until the container is open.
                        result.AsyncWaitHandle.WaitOne();
                        using StorageContainer container = _storage_device.EndOpenContainer(result);
                        result.AsyncWaitHandle.Close();
                        // The old file is deleted before the new one is written.
                        if (container.FileExists(Filename))
                        {
                            container.DeleteFile(Filename);
                        }
                        _Save(_data_to_save, container.CreateFile(Filename), true);
                        container.Dispose();

                        // Any exception leaves the data queued, so the save is retried on the next
                        // Update; the container is disposed either way.
                        _data_to_save = null;
                    } 
                    catch(Exception)
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Only queues the data; the next Update writes it. Returns false before loading has
        /// finished or while no device is set. A second call before that write replaces the queued
        /// object.
        /// </summary>
        public bool Save(object save_data)
        {
            if (!_b_loaded || _storage_device == null)
                return false;

            _data_to_save = save_data;

            return true;
        }
        /// <summary>
        /// With encrypt, the object's UTF-8 XML is turned into a string and encrypted, and that
        /// ciphertext string is what gets serialized. Without it, the object's plain XML is
        /// written.
        /// </summary>
        private static bool _Save(object save_data, Stream stream, bool encrypt)
        {
            // The stream is closed even when serializing throws.
            using Stream to_close = stream;
            XmlSerializer serializer = new XmlSerializer(save_data.GetType());

            if (encrypt)
            {
                MemoryStream mem_stream = new MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(mem_stream, Encoding.UTF8);

                serializer.Serialize(writer, save_data);

                mem_stream = (MemoryStream)writer.BaseStream;
                string decrypted = fgGenerics.UTF8ByteArrayToString(mem_stream.ToArray());

                string encrypted = RijndaelSimple.Encrypt(decrypted, pp, pepper, "SHA1", iter, vec, 256);

                save_data = encrypted;
                serializer = new XmlSerializer(save_data.GetType());
            }

            serializer.Serialize(stream, save_data);
            stream.Close();

            return true;
        }
        /// <summary>
        /// Writes the object's ToString plus a newline, unencrypted, replacing any existing file.
        /// </summary>
        public static void SaveAsText(object save_data, string filename)
        {
            TextWriter tw = File.CreateText(filename);
            tw.WriteLine(save_data.ToString());
            tw.Close();
            tw.Dispose();
        }
        public static bool Save(object save_data, string filename)
        {
            return Save(save_data, filename, true);
        }
        /// <summary>
        /// Any exception, for example a missing directory, returns false.
        /// </summary>
        public static bool Save(object save_data, string filename, bool encrypt)
        {
            try
            {

                Stream stream = File.Open(filename, FileMode.Create);
                return _Save(save_data, stream, encrypt);
            } 
            catch
            {
                return false;
            } 
        }

        /// <summary>
        /// Reverses _Save: reads the XML string, decrypts it and deserializes it as _type_to_save.
        /// A missing file and any failure, such as a key mismatch or corrupt data, both give the
        /// callback null, so it cannot tell them apart.
        /// </summary>
        private void Load()
        {
            if (_storage_device.IsConnected)
            {
                try
                {

                    IAsyncResult result = _storage_device.BeginOpenContainer(fgGame.Get.GetName(), null, null);
                    result.AsyncWaitHandle.WaitOne();
                    using StorageContainer container = _storage_device.EndOpenContainer(result);
                    result.AsyncWaitHandle.Close();
                    if (container.FileExists(Filename))
                    {
                        // Closed at the end of this block, also when reading the file throws.
                        using Stream stream = container.OpenFile(Filename, FileMode.Open);
                        string str = "";
                        XmlSerializer serializer = new XmlSerializer(str.GetType());
                        str = (string)serializer.Deserialize(stream);

                        string decrypted = RijndaelSimple.Decrypt(str, pp, pepper, "SHA1", iter, vec, 256);

                        XmlSerializer save_serializer = new XmlSerializer(_type_to_save);
                        MemoryStream mem_stream = new MemoryStream(fgGenerics.StringToUTF8ByteArray(decrypted));
                        XmlTextWriter tw = new XmlTextWriter(mem_stream, Encoding.UTF8);

                        object loaded = save_serializer.Deserialize(mem_stream);
                        _loaded_cbk(loaded);
                        stream.Close();
                    }
                    else
                    {
                        _loaded_cbk(null);
                    }
                    container.Dispose();
                }
                catch (Exception)
                {
                    _loaded_cbk(null);
                }

            }

            _b_loaded = true;
        }
        /// <summary>
        /// A null or disconnected device leaves _storage_device null, so the next Update shows the
        /// selector again.
        /// </summary>
        private void StorageSelectedCbk(IAsyncResult res)
        {
            _storage_device = StorageDevice.EndShowSelector(res);
            _b_device_opening = false;

            if (_storage_device != null && !_storage_device.IsConnected)
            {
                _storage_device = null;
            }
        }

    }
}
