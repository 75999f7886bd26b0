using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Caldafen.Bigbox.Utils.Db
{
    /// <summary>
    /// Base for a settings file at "&lt;base dir&gt;Data\&lt;GetSettingsFilename()&gt;", loaded at
    /// construction and reloaded when the file is written. GetSettingsFilename runs from this
    /// constructor, before any subclass constructor body, so it must not rely on subclass fields.
    /// </summary>
    internal abstract class AbstractSettings
    {
        private Int64 _fswFileLastWriteTimeTicks;
        private readonly FileSystemWatcher _fsw = new FileSystemWatcher();

        protected AbstractSettings()
        {
            SetupFileSystemWatcher();

            // The first load raises no SettingsChanged, since no handler can be subscribed yet.
            _ = LoadSettingsFromDisk(true);
        }    // ctor

        public event EventHandler SettingsChanged;

        /// <summary>
        /// Returns the subclass result only after a successful read, and false for a missing or
        /// malformed file. On IOException it returns false and schedules a retry after one second,
        /// up to three times; a retry that succeeds raises SettingsChanged itself.
        /// </summary>
        private Boolean LoadSettingsFromDisk(
            Boolean firstCall = false, Int32 retryCount = 0)
        {
            String xmlPath = String.Format("{0}Data\\{1}",
                AppDomain.CurrentDomain.BaseDirectory, GetSettingsFilename());

            Boolean tell = false;

            if (File.Exists(xmlPath))
            {
                try
                {
                    XElement root;

                    using (FileStream fs = new FileStream(xmlPath,
                        FileMode.Open, FileAccess.Read,
                        FileShare.Read))
                    {
                        root = XDocument.Load(fs).Root;
                    }

                    tell = DoLoadSettingsFromDisk(root);
                }
                catch (IOException)
                {
                    if (retryCount < 3)
                    {
                        // A timer of its own: the watcher calls on a pool thread, whose dispatcher
                        // never runs.
                        Task.Delay(1000).ContinueWith(t =>
                        {
                            if (LoadSettingsFromDisk(
                                false, retryCount + 1))
                            {
                                LaunchboxData.Instance.ClearCache();
                                SettingsChanged?.Invoke(
                                    this, EventArgs.Empty);
                            }
                        });
                    }
                }
                catch (XmlException)
                {
                    // The settings keep their values until the file is saved whole.
                }
            }

            return tell;
        }    // LoadSettingsFromDisk

        private void SetupFileSystemWatcher()
        {
            _fsw.Path = String.Format("{0}Data\\",
                AppDomain.CurrentDomain.BaseDirectory);
            _fsw.Filter = GetSettingsFilename();
            _fsw.NotifyFilter = NotifyFilters.LastWrite;
            _fsw.Changed += (o, e) =>
            {
                // Changed can fire several times per save. Only a write time newer than the last
                // one handled triggers a reload.
                Int64 fileLastWriteTimeTicks =
                    File.GetLastWriteTime(e.FullPath).Ticks;

                if (fileLastWriteTimeTicks > _fswFileLastWriteTimeTicks)
                {
                    _fswFileLastWriteTimeTicks =
                        fileLastWriteTimeTicks;

                    // A short pause lets the writer finish. A file still locked goes through the
                    // retry path.
                    Thread.Sleep(50);

                    if (LoadSettingsFromDisk())
                    {
                        LaunchboxData.Instance.ClearCache();
                        SettingsChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            };
            _fsw.EnableRaisingEvents = true;
        }    // SetupFileSystemWatcher

        protected abstract Boolean DoLoadSettingsFromDisk(XElement root);
        protected abstract String GetSettingsFilename();
    }    // AbstractSettings
}    // Caldafen.Bigbox.Utils.Db
