/*
 * Stores one settings object of type T as indented JSON, in a file named after the type. The file
 * lives in a folder under an application data path read from the machine registry. Reads and
 * writes retry other failures for up to eleven attempts with short sleeps, while a missing file or
 * directory is rethrown at once. A static lock, one per closed type T, serialises file access
 * within the process. A file this class creates is given full control for the Everyone group.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IndexCommons.Utils {
    public class SettingsStorage<T> where T : new() {
        const string SettingsPath = "Fenvalio";
        public string SettingsFile { get; private set; }

        /// <summary>
        /// Any registry error, including a missing key, is swallowed. It then surfaces as the
        /// installation exception below, because the path stays empty.
        /// </summary>
        public SettingsStorage() {
            string appDataPath = "";
            try {
                var registryKey = Registry.LocalMachine.OpenSubKey("Software\\Fenvalio");
                appDataPath = (string)registryKey.GetValue("AppData", "");
            }
            catch {

            }
            if (string.IsNullOrWhiteSpace(appDataPath)) throw new Exception("There is a problem with the installation, please try to reinstall the application.");
            // For example, for a type named AppSettings the file is AppSettings.json inside the
            // SettingsPath folder under the registry path.
            SettingsFile = Path.Combine(appDataPath, SettingsPath, typeof(T).Name + ".json");
        }

        private static Object SyncObj = new object();
        public T GetSettings() {
            int numTries = 10;
            while (true) {
                try {
                    string setText = "";
                    lock (SyncObj) {
                        setText = File.ReadAllText(SettingsFile);
                    }
                    try {
                        var value = JsonConvert.DeserializeObject<T>(setText);
                        // A file containing only JSON null yields a freshly constructed T.
                        if (value != null)
                            return value;
                        else
                            return new T();
                    }
                    catch (Exception ex) {
                        new Logging().Error("FenvalioService", ex, "Deserialization failed");
                        // Turning a parse failure into FileNotFoundException makes the catch below
                        // rethrow it, so a corrupt file is not retried.
                        throw new FileNotFoundException();
                    }
                }
                catch (DirectoryNotFoundException ex) {
                    throw ex;
                }
                catch (FileNotFoundException ex) {
                    throw ex;
                }
                catch (Exception ex) {
                    numTries--;
                    // numTries starts at 10 and the throw comes when it drops below zero, which
                    // allows eleven attempts in total.
                    if (numTries < 0) throw ex;
                    System.Threading.Thread.Sleep(230);
                }
            }
        }
        public void SetSettings(T value) {
            int numTries = 10;
            while (true) {
                try {
                    var serializedSetting = JsonConvert.SerializeObject(value, Formatting.Indented);
                    // Creates the settings folder if it does not exist yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                    lock (SyncObj) {
                        // Checked before writing, so access is widened only when this call creates
                        // the file.
                        bool exists = File.Exists(SettingsFile);
                        File.WriteAllText(SettingsFile, serializedSetting);
                        if (!exists) {
                            SetFileAccessToEverybody();
                        }
                    }
                }
                catch (Exception ex) {
                    numTries--;
                    if (numTries < 0) throw (ex);
                    System.Threading.Thread.Sleep(200);
                    continue;
                }
                break;
            }
        }

        public void SetFileAccessToEverybody() {
            try {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(SettingsFile);
                var fileSecurity = fileInfo.GetAccessControl();
                fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                                                 System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
            catch { }
        }
    }
}
