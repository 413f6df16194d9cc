/*
 * Holds the program's settings as one static instance, read from and written to Settings.xml
 * through the XML helpers in Serialization. Load must run before anything reads Current. It builds
 * and saves defaults when the file is absent. When the file cannot be parsed, or holds a version
 * other than 1, it deletes the file and calls itself, so the next pass takes the default branch.
 * Save writes Current back whole. Every property is public with a getter and setter so that
 * XmlSerializer can round-trip it. NetworkMode comes from the statically imported SIM5320 type.
 */
using static SharedCore.Devices.SIM5320;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace CellularMeter.Engine
{
    /// <summary>
    /// Single user settings object, kept in Settings.xml in the working folder.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        #region CurrentSettings

        /// <summary>
        /// Set by Load; all windows read and write this one instance.
        /// </summary>
        public static Settings Current
        { get; set; }

        #endregion CurrentSettings

        #region Metadata

        /// <summary>
        /// Any value other than 1 makes Load delete the file and rebuild defaults.
        /// </summary>
        public int ConfigVersion
        { get; set; }

        #endregion Metadata

        #region Commands

        #region BCCHScan

        /// <summary>
        /// The default branch of Load never assigns this list, so on a freshly created settings
        /// file it stays null, and code that reads it must allow for that.
        /// </summary>
        public List<string> SIMOperators
        {
            get; set;
        }

        #endregion BCCHScan

        /// <summary>
        /// Defaults to EGSM900 in Load. DataCollector puts it into the prefix of every scan band
        /// and extended scan line, so changing it changes how later log lines are tagged.
        /// </summary>
        public NetworkMode Mode
        { get; set; }

        //выбор SIM
        public int SelectedSim
        { get; set; }

        #region USSDСommands

        /// <summary>
        /// The six balance request strings all default to *100# in Load, one per numbered slot.
        /// Values read from an existing file are kept as stored, empty text included.
        /// </summary>
        public string BalanceNumber1
        { get; set; }

        public string BalanceNumber2
        { get; set; }

        public string BalanceNumber3
        { get; set; }

        public string BalanceNumber4
        { get; set; }

        public string BalanceNumber5
        { get; set; }

        public string BalanceNumber6
        { get; set; }

        #endregion USSDСommands

        #region MSRCommands

        /// <summary>
        /// CheckPowerNumbersWin shows these six values and saves them back together, one text field
        /// each. Load sets no default, so on a fresh file they start null and the window's fields
        /// show empty.
        /// </summary>
        public string BerNumber1
        { get; set; }

        public string BerNumber2
        { get; set; }

        public string BerNumber3
        { get; set; }

        public string BerNumber4
        { get; set; }

        public string BerNumber5
        { get; set; }

        public string BerNumber6
        { get; set; }

        #endregion MSRCommands

        #endregion Commands

        #region BCCHSettings

        /// <summary>
        /// Ranges may share a name and need not be in channel order.
        /// </summary>
        public List<ChannelGroup> ChannelGroups
        { get; set; }

        #endregion BCCHSettings

        #region Interface

        #region WCDMATable

        /// <summary>
        /// On a fresh settings file, the reflection loop in Load sets each WCDMA table flag to
        /// true, the visDef flags included. A file read from disk keeps whatever was stored.
        /// </summary>
        public bool visType
        { get; set; }

        public bool visPSC
        { get; set; }

        public bool visFreq
        { get; set; }

        public bool visRSSI
        { get; set; }

        public bool visSSC
        { get; set; }

        public bool visSttd
        { get; set; }

        public bool visTotEcio
        { get; set; }

        public bool visEcio
        { get; set; }

        public bool visRscp
        { get; set; }

        public bool visWinSize
        { get; set; }

        public bool visDefType
        { get; set; }

        public bool visDefPSC
        { get; set; }

        public bool visDefFreq
        { get; set; }

        public bool visDefSSC
        { get; set; }

        public bool visDefSttd
        { get; set; }

        public bool visDefTotEcio
        { get; set; }

        public bool visDefEcio
        { get; set; }

        public bool visDefRscp
        { get; set; }

        public bool visDefWinSize
        { get; set; }

        #endregion WCDMATable

        #region GSMTable

        /// <summary>
        /// The GSM table flags follow the same rule: all true on a fresh file, otherwise exactly as
        /// stored in Settings.xml.
        /// </summary>
        public bool visARFCN
        { get; set; }

        public bool visMCC
        { get; set; }

        public bool visMNC
        { get; set; }

        public bool visLAC
        { get; set; }

        public bool visID
        { get; set; }

        public bool visBSIC
        { get; set; }

        public bool visRXLev
        { get; set; }

        public bool visC1
        { get; set; }

        public bool visC2
        { get; set; }

        public bool visTA
        { get; set; }

        public bool visTXPWR
        { get; set; }

        public bool visDefARFCN
        { get; set; }

        public bool visDefMCC
        { get; set; }

        public bool visDefMNC
        { get; set; }

        public bool visDefLAC
        { get; set; }

        public bool visDefID
        { get; set; }

        public bool visDefBSIC
        { get; set; }

        public bool visDefRXLev
        { get; set; }

        public bool visDefC1
        { get; set; }

        public bool visDefC2
        { get; set; }

        public bool visDefTA
        { get; set; }

        public bool visDefTXPWR
        { get; set; }

        #endregion GSMTable

        #endregion Interface

        #region Script

        /// <summary>
        /// Loads settings, or writes defaults when the file is missing, unreadable or of another
        /// version.
        /// </summary>
        public static void Load()
        {
            // The relative name resolves against the current working folder, so starting the
            // program from another folder reads or creates a separate Settings.xml there.
            if (!File.Exists("Settings.xml"))
            {
                // не существует файла настроек
                // записать по умолчанию

                Settings.Current = new Settings()
                {
                    ConfigVersion = 1,
                    Mode = NetworkMode.EGSM900,
                    BalanceNumber1 = "*100#",
                    BalanceNumber2 = "*100#",
                    BalanceNumber3 = "*100#",
                    BalanceNumber4 = "*100#",
                    BalanceNumber5 = "*100#",
                    BalanceNumber6 = "*100#",
                    ChannelGroups = new List<ChannelGroup>()
                    {
                        new ChannelGroup()
                        {
                            // One operator can own several ranges, each its own entry with the
                            // same name and colour.
                            Color = Colors.Red,
                            Name = "MTS",
                            StartChannel = 1,
                            StopChannel = 23
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Yellow,
                            Name = "Bee",
                            StartChannel = 25,
                            StopChannel = 73
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Red,
                            Name = "MTS",
                            StartChannel = 75,
                            StopChannel = 99
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Green,
                            Name = "Mega",
                            StartChannel = 101,
                            StopChannel = 114
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Red,
                            Name = "MTS",
                            StartChannel = 116,
                            StopChannel = 124
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Green,
                            Name = "Mega",
                            StartChannel = 1014,
                            StopChannel = 1023
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Yellow,
                            Name = "Bee",
                            StartChannel = 512,
                            StopChannel = 610
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Green,
                            Name = "Mega",
                            StartChannel = 613,
                            StopChannel = 760
                        },
                        new ChannelGroup()
                        {
                            Color = Colors.Red,
                            Name = "MTS",
                            StartChannel = 763,
                            StopChannel = 885
                        }
                    }
                };

                // Every bool property, meaning all column visibility flags, starts as true.
                PropertyInfo[] props = Settings.Current.GetType().GetProperties();

                foreach (var prop in props)
                {
                    // Only properties of exact type bool match, so ConfigVersion, SelectedSim,
                    // Mode, the strings and the lists keep the values set in the initializer
                    // above.
                    if (prop.PropertyType == typeof(bool))
                    {
                        // A null index argument is used because none of these properties is
                        // indexed.
                        prop.SetValue(Settings.Current, true, null);
                    }
                }

                // Defaults are saved at once, so the next start takes the load path.
                Serialization.Save<Settings>(Settings.Current, "Settings.xml");
            }
            else
            {
                // A parse failure and a version mismatch both end in deleting the file and calling
                // Load again, which then rebuilds defaults.
                try
                {
                    // Serialization.Load rethrows any parse failure as a bare exception, which
                    // lands in the catch below. A readable file replaces Current entirely.
                    Settings.Current = Serialization.Load<Settings>("Settings.xml");

                    // An old version is thrown away; no field is carried over.
                    if (Settings.Current.ConfigVersion != 1)
                    {
                        // A file without a ConfigVersion element deserialises it as 0, so it is
                        // deleted here as well.
                        File.Delete("Settings.xml");

                        // After deletion the recursive call takes the default branch.
                        Load();
                    }
                }
                catch
                {
                    // An unreadable file is deleted and replaced by defaults; a delete failure
                    // escapes from here.
                    File.Delete("Settings.xml");

                    // The nested call finds no file, rebuilds the defaults, replaces Current and
                    // writes a new Settings.xml.
                    Settings.Load();
                }
            }
        }

        /// <summary>
        /// Writes whatever Current holds over Settings.xml, so Current must already have been set
        /// by Load, and changes made by a window reach the file only when this runs.
        /// </summary>
        public static void Save()
        {
            Serialization.Save<Settings>(Settings.Current, "Settings.xml");
        }

        #endregion Script
    }
}
