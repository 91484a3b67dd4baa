/*
 * Round-trips the LorneZo configuration classes through XML files in throwaway folders and checks
 * what each load restores. NewFolder makes a folder, records it for Dispose to delete and sets up
 * the OemSettings and InkTypes singletons. Calls that may show message boxes run inside
 * ModalBoxes.Run, which returns the texts of the boxes shown, so an empty list means no box
 * appeared. The line test builds a system with a line, a print controller and its pens, then
 * saves, loads and saves again. The other tests cover a malformed line file, the TIPS settings,
 * users, alpha codes, pen id decoding, and how OemSettings and InkTypes fall back when their
 * encrypted files are missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Brarimex.Utilities;
using LorneZo.Configuration;
using Xunit;

namespace LorneZo.Tests.Configuration
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// Every folder that NewFolder makes is recorded, including several from one test, so
        /// Dispose removes them all.
        /// </summary>
        private readonly List<string> m_folders = new List<string>();

        public void Dispose()
        {
            foreach (string folder in m_folders)
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// A new empty folder. OemSettings and InkTypes, which the configuration classes read, are
        /// made as the Director makes them (their files are missing, so each keeps its defaults).
        /// </summary>
        private string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lornezo-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            m_folders.Add(folder);
            // Creating the singletons shows boxes about their missing files, so it runs where
            // those boxes are collected instead of being left open.
            ModalBoxes.Run(() =>
            {
                OemSettings.CreateInstance(folder);
                InkTypes.CreateInstance(folder);
            });
            return folder;
        }

        [Fact]
        public void LineConfiguration_SavedThroughSystemConfiguration_LoadsBackEqual()
        {
            string folder = NewFolder();
            SystemConfiguration system = new SystemConfiguration();
            LineConfig line = new LineConfig();
            line.Name = "Packing";
            line.ConveyorDirection = ConveyorDirection.RightToLeft;
            line.VerticalResolution = VerticalResolution.DPI_300_ODD;
            system.Devices.Add(line);
            // The line is linked to its system before the controller is added. After the load, the
            // controller's LineConfig is checked to be the loaded line object itself.
            line.BuildDependencies(system);
            // The number, the MAC and the loopback address given here are the values checked after
            // the load.
            line.AddPrintController(1, new MACAddress("00-1A-2B-3C-4D-5E"), IPAddress.Loopback,
                                    IPAddress.Parse("255.255.255.0"), IPAddress.Any);
            PrintControllerConfig pc = line.PrintControllerConfigs[0];
            pc.UseEmulator = true;
            pc.JetEngineType = JetHW.HP_Core2;
            // On an HP_Core2 engine the default setup gives pens A to D in one group that starts
            // at pen 1 and has four pens, as the assertions after loading expect.
            pc.SetupDefaultPenGroups();
            string file = Path.Combine(folder, "Line1.xml");
            // An empty list of boxes means the save showed no message.
            Assert.Empty(ModalBoxes.Run(() => system.Save(file)));

            SystemConfiguration loaded = new SystemConfiguration();
            bool ok = false;
            Assert.Empty(ModalBoxes.Run(() => ok = loaded.Load(file)));
            Assert.True(ok);

            // Every device comes back as its own class (from "_type") and is linked to its parent.
            Assert.Equal(system.Devices.Cast<Device>().Select(d => d.GetType()),
                         loaded.Devices.Cast<Device>().Select(d => d.GetType()));
            // Find looks the device up by Guid, and the cast checks that it came back as a
            // LineConfig.
            LineConfig line2 = (LineConfig)loaded.Devices.Find(line.Guid);
            Assert.Equal(ConveyorDirection.RightToLeft, line2.ConveyorDirection);
            Assert.Equal(VerticalResolution.DPI_300_ODD, line2.VerticalResolution);
            PrintControllerConfig pc2 = Assert.Single(line2.PrintControllerConfigs);
            Assert.Equal(1, pc2.Number);
            Assert.Same(line2, pc2.LineConfig);
            Assert.Equal("00-1A-2B-3C-4D-5E", pc2.MACAddress.ToString());
            Assert.Equal(IPAddress.Loopback, pc2.IPAddress);
            Assert.True(pc2.UseEmulator);
            Assert.Equal(JetHW.HP_Core2, (JetHW)pc2.JetEngineType);
            Assert.Equal(new[] { PenLetter.A, PenLetter.B, PenLetter.C, PenLetter.D }, pc2.PenConfigs.Select(p => p.PenLetter).ToArray());
            // The test never sets the alignment values, so this checks that whatever the setup
            // gave them survives the round trip.
            Assert.Equal(pc.PenConfigs.Select(p => p.AlignmentAdjustment), pc2.PenConfigs.Select(p => p.AlignmentAdjustment));
            PenGroupConfig group = Assert.Single(pc2.PenGroupConfigs);
            Assert.Equal(PenStallIDs.HP_OEM_Plastic, group.PenStallID);
            Assert.Equal(1, group.FirstPen);
            Assert.Equal(4, group.NumberOfPens);

            // A device whose Guid is there already is refused, and the list keeps step with the map.
            int count = loaded.Devices.Count;
            // ThrowsAny also accepts a subclass of ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => loaded.Devices.Add(line2));
            Assert.Equal(count, loaded.Devices.Count);

            // Saved again, the loaded configuration writes the very same file.
            string again = Path.Combine(folder, "Line1-again.xml");
            loaded.Save(again);
            // Comparing the whole text catches any value or element that the load dropped or
            // changed.
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
        }

        [Fact]
        public void MalformedLineFile_IsNotLoadedAndIsMovedAside()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "Line1.xml");
            // The XML is cut short: the configuration and devices elements are never closed.
            File.WriteAllText(file, "<configuration><devices>");

            // ok starts true, so the assertion below shows that Load returned false and not that
            // the lambda never ran.
            bool ok = true;
            List<string> shown = ModalBoxes.Run(() => ok = new SystemConfiguration().Load(file));

            Assert.False(ok);
            Assert.False(File.Exists(file));
            // The bad file is renamed, in the same folder, to a name ending in _Line1.xml, and the
            // one box shown names the new file.
            string moved = Path.GetFileName(Assert.Single(Directory.GetFiles(folder, "*_Line1.xml")));
            Assert.Contains(moved, Assert.Single(shown));
        }

        [Fact]
        public void TipsConfig_SavedAndLoaded()
        {
            string folder = NewFolder();
            string file = Path.Combine(folder, "TIPSConfiguration.xml");
            TipsConfig tips = new TipsConfig();
            tips.ModifyForXP();
            tips.SystemUnit = SystemUnit.Metric;
            tips.PrintSpeedDisplayUnit = PrintSpeedDisplayUnit.MetersPerMinute;
            tips.AutoLoadLastJob = true;
            tips.Priority = "Normal";
            // Permissions is indexed by element, and the level set here is one the load must
            // restore.
            tips.Permissions[PermissionElement.LoadJob].Level = PermissionLevel.Technician;
            Assert.Empty(ModalBoxes.Run(() => tips.Save(file)));
            // The saved text is kept so it can be compared with what Load writes back.
            string saved = File.ReadAllText(file);

            TipsConfig loaded = new TipsConfig();
            Assert.Empty(ModalBoxes.Run(() => loaded.Load(file)));

            // The test never set the Guid or the IP address on the first object; they must still
            // match after the load.
            Assert.Equal(tips.Guid, loaded.Guid);
            Assert.Equal(tips.IPAddress, loaded.IPAddress);
            Assert.Equal(SystemUnit.Metric, loaded.SystemUnit);
            Assert.Equal(PrintSpeedDisplayUnit.MetersPerMinute, loaded.PrintSpeedDisplayUnit);
            Assert.True(loaded.AutoLoadLastJob);
            Assert.Equal("Normal", loaded.Priority);
            Assert.Equal(PermissionLevel.Technician, loaded.Permissions[PermissionElement.LoadJob].Level);
            // Load writes the file back; nothing is lost on the way.
            Assert.Equal(saved, File.ReadAllText(file));
        }

        [Fact]
        public void Users_AddedSavedLoadedFoundAndRemoved()
        {
            // The test does not create the Users subfolder, so the save must make it for the load
            // below to find any users.
            string file = Path.Combine(NewFolder(), "Users", "Users.xml");
            UserManager users = new UserManager();
            users.AddUser("anna", "1234", PermissionLevel.Operator);
            users.AddUser("tom", "secret", PermissionLevel.Technician);
            Assert.Empty(ModalBoxes.Run(() => users.Save(file)));

            UserManager loaded = new UserManager();
            loaded.Load(file);

            // Users come back in the order they were added.
            Assert.Equal(new[] { "anna", "tom" }, loaded.Users.Select(u => u.UserName));
            UserConfig tom = loaded.Find("tom");
            // The password is read back as the same text it was given.
            Assert.Equal("secret", tom.Password);
            Assert.Equal(PermissionLevel.Technician, tom.PermissionLevel);
            Assert.True(loaded.RemoveUser("anna"));
            Assert.False(loaded.Exists("anna"));
            Assert.Null(loaded.Find("anna"));
            // RemoveUser returns false for a name that is not there, instead of throwing.
            Assert.False(loaded.RemoveUser("nobody"));
        }

        [Fact]
        public void AlphaCodes_OfEveryType_SavedAndLoaded()
        {
            string file = Path.Combine(NewFolder(), "AlphaCodes.xml");
            AlphaCodeManager codes = new AlphaCodeManager();
            // Every value of the enum is covered, so a type added later is tested without changing
            // this test.
            AlphaCodeType[] types = (AlphaCodeType[])Enum.GetValues(typeof(AlphaCodeType));
            foreach (AlphaCodeType type in types)
                codes.GetAlphaCodeList(type)[1].Code = "Q" + (int)type;
            Assert.Empty(ModalBoxes.Run(() => codes.Save(file)));

            AlphaCodeManager loaded = new AlphaCodeManager();
            Assert.Empty(ModalBoxes.Run(() => loaded.Load(file)));

            // A fresh manager supplies the default lists. Comparing entry 0 and the length shows
            // that the load kept the untouched entries and neither added nor dropped any.
            AlphaCodeManager defaults = new AlphaCodeManager();
            foreach (AlphaCodeType type in types)
            {
                List<IAlphaCode> list = loaded.GetAlphaCodeList(type);
                Assert.Equal("Q" + (int)type, list[1].Code);
                Assert.Equal(defaults.GetAlphaCodeList(type)[0].Code, list[0].Code);
                Assert.Equal(defaults.GetAlphaCodeList(type).Count, list.Count);
            }
        }

        [Fact]
        public void PenIds_Decoded()
        {
            // NewFolder is called only for the OemSettings and InkTypes it sets up; the folder
            // itself is not used.
            NewFolder();
            PenIds ids = new PenIds();
            ids.Add(PenLetter.A, 0x3fffff);     // empty stall
            ids.Add(PenLetter.B, 0x280800);     // inkjet cartridge, type 0x501
            ids.Add(PenLetter.C, 0x380800);     // bulk inkjet, type 0x701 read as 0x501
            ids.Add(PenLetter.D, 0x000800);     // not an inkjet cartridge

            Assert.True(ids.IsEmpty(PenLetter.A));
            Assert.False(ids.IsIncjetCartridge(PenLetter.A));
            Assert.Equal("Empty", ids.GetCartridgeName(PenLetter.A));
            // An empty stall still reports type id 2, the same as the non-inkjet pen D below.
            Assert.Equal(2, ids.GetCartridgeTypeId(PenLetter.A));

            Assert.True(ids.IsIncjetCartridge(PenLetter.B));
            Assert.False(ids.IsBulkInkCartridge(PenLetter.B));
            Assert.Equal(0x501, ids.GetCartridgeTypeId(PenLetter.B));
            // Type 0x501 has no name of its own, so the generic inkjet name is given; the bulk pen
            // C gets the same name with "Bulk - " in front.
            Assert.Equal("Unknown jet.fuel cartridge", ids.GetCartridgeName(PenLetter.B));

            Assert.True(ids.IsBulkInkCartridge(PenLetter.C));
            Assert.Equal(0x501, ids.GetCartridgeTypeId(PenLetter.C));
            Assert.Equal("Bulk - Unknown jet.fuel cartridge", ids.GetCartridgeName(PenLetter.C));

            Assert.Equal("Unknown ink cartridge", ids.GetCartridgeName(PenLetter.D));
            Assert.Equal(2, ids.GetCartridgeTypeId(PenLetter.D));
            // PenLetter.None was never added and is not reported as empty.
            Assert.False(ids.IsEmpty(PenLetter.None));

            // Adding a letter again replaces its id, so D now reads as empty.
            ids.Add(PenLetter.D, 0x3fffff);
            Assert.True(ids.IsEmpty(PenLetter.D));
        }

        [Fact]
        public void OemSettings_FallBackToDefaults_WhenEncryptedFileMissingOrUnreadable()
        {
            // The singleton's private static field is reached by reflection, so each pass can
            // clear it and make CreateInstance build a new one.
            FieldInfo instance = typeof(OemSettings).GetField("m_oemSettings", BindingFlags.NonPublic | BindingFlags.Static);
            object previous = instance.GetValue(null);
            try
            {
                string missing = NewFolder();
                string unreadable = NewFolder();
                // These few bytes are not a settings file the code can read.
                File.WriteAllBytes(Path.Combine(unreadable, "custom.config"), new byte[] { 0x1f, 0x8b, 0x08, 0x00 });

                foreach (string folder in new[] { missing, unreadable })
                {
                    // Clearing the field first means each CreateInstance call builds a new
                    // instance from its folder.
                    instance.SetValue(null, null);
                    List<string> shown = ModalBoxes.Run(() => OemSettings.CreateInstance(folder));

                    // Both the missing and the unreadable file show exactly one box naming
                    // custom.config, and Current is still set afterwards.
                    Assert.Contains("custom.config", Assert.Single(shown));
                    Assert.NotNull(OemSettings.Current);
                }
            }
            finally
            {
                // A null earlier value is not written back, so the last instance made here stays
                // as Current.
                if (previous != null)
                    instance.SetValue(null, previous);
            }
        }

        [Fact]
        public void InkTypes_DefaultSetForTheImager_KeepsTheInkIds()
        {
            string folder = NewFolder();
            string plain = Path.Combine(folder, "plain.xml");
            // Ids as the ink types file holds them, in hexadecimal: 1, 2 and 1024.
            File.WriteAllText(plain, "<inkParameters><REVISION>1.0</REVISION><inkTypes>" +
                "<inkType><id>1</id><description>Managed</description></inkType>" +
                "<inkType><id>2</id><description>Non-managed</description></inkType>" +
                "<inkType><id>400</id><description>Custom</description></inkType></inkTypes></inkParameters>");
            InkTypes inks = new InkTypes(folder);
            // Load with a path reads plain XML, with the ids in it read as hexadecimal.
            inks.Load(plain);

            // The generated text is written back and read by a second instance, so the checks show
            // it keeps each id: the id written as 400 is found as 1024.
            File.WriteAllText(plain, inks.GenerateDefaultInkTypes4());
            InkTypes sent = new InkTypes(folder);
            sent.Load(plain);

            // The two preset lookups find the descriptions that were given for ids 1 and 2.
            Assert.Equal("Managed", sent.GetInkType(PresetInk.DefaultManaged).Description);
            Assert.Equal("Non-managed", sent.GetInkType(PresetInk.DefaultNonManaged).Description);
            Assert.Equal("Custom", sent.GetInkType(1024).Description);
        }

        [Fact]
        public void InkTypes_StayEmpty_WhenEncryptedFileMissingOrUnreadable()
        {
            string folder = NewFolder();
            // The new folder has no custom ink file.
            InkTypes inks = new InkTypes(folder);

            // Load with no path reads the encrypted custom file. When that file is absent, one box
            // is shown and nothing is loaded.
            Assert.Contains("File does not exitst", Assert.Single(ModalBoxes.Run(() => inks.Load())));
            Assert.Null(inks.GetInkType(PresetInk.DefaultManaged));
            Assert.Null(inks.Revision);
            // With nothing loaded, the generated default ink types are empty text.
            Assert.Equal("", inks.GenerateDefaultInkTypes4());

            // A plain text file at the custom path cannot be read as the encrypted file, so the
            // load shows an ERROR box and the list stays empty.
            File.WriteAllText(inks.GetCustomInkTypesFilePath(), "encrypted");
            Assert.Contains("ERROR", Assert.Single(ModalBoxes.Run(() => inks.Load())));
            Assert.Null(inks.GetInkType(PresetInk.DefaultNonManaged));
            string contents = null;
            // ReadContents shows one box on the same file and returns empty text.
            Assert.Single(ModalBoxes.Run(() => contents = inks.ReadContents()));
            Assert.Equal("", contents);
        }
    }
}
