/*
 * Round-trips clsConfigProcess settings through its XML files in a fresh directory, and checks its
 * look-up, sort and copy helpers. newSettings fills every section in memory, and the save methods
 * write them to disk. A second instance loads them back, so the asserts compare values that have
 * passed through disk. Other tests cover a missing file, fixSpell's respelling of the older
 * extension tag, and searches by id, name and extension.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// File names are appended straight to m_sDir, so the directory path must end in a
        /// separator.
        /// </summary>
        private readonly string m_sDir = clsCommonUtil.chkPathEnd(TestFiles.NewDir());

        private static clsConfigProcess newSettings()
        {
            clsConfigProcess cConf = new clsConfigProcess();
            cConf.CONFIG_INFO.WaveLength = 1.54;
            cConf.CONFIG_INFO.Center = new PointF(10.5f, 20.25f);
            cConf.CONFIG_INFO.ImgExtension = "tif";
            // Counter files are numbered as they are set, so the second is expected to get No
            // "02".
            cConf.setCounterFile(new[] { "a.txt", "b.txt" });
            cConf.FACILITY_INFO.Facility.Add(new clsFacility
            {
                Id = "01", Name = "BL40", Extension = "dat",
                CounterFile = new List<clsCounterFile> { new clsCounterFile { Id = "0101", Name = "I0", Col = 1 }, new clsCounterFile { Id = "0102", Name = "I1", Col = 2 } }
            });
            // "0199" is a custom type with no size, and "0101" has a fixed size of 487 x 195.
            cConf.DETECTOR_INFO.FileType.Add(new clsFileType
            {
                Id = "01", Name = "Pilatus", ImgExtension = "tif, cbf",
                DetectorType = new List<clsDetectorType> { new clsDetectorType { Id = "0199", Name = "Custom" }, new clsDetectorType { Id = "0101", Name = "100K", Width = 487, Height = 195 } }
            });
            // Calibrants are added out of Id order, so sortCalibrant has something to reorder.
            cConf.CALIBRANT_INFO.Calibrant.Add(new clsCalibrantItem { Id = "2", Name = "CeO2", D = new List<clsCalibrantD> { new clsCalibrantD { Id = "1", Value = 3.1243 } } });
            cConf.CALIBRANT_INFO.Calibrant.Add(new clsCalibrantItem { Id = "1", Name = "AgBh" });
            cConf.SYSTEM_INFO.SysLogPath = "log";
            cConf.CALIBRATION_INFO.Distance = 250.5;
            return cConf;
        }

        [Fact]
        public void EverySettingsFileRoundTrips()
        {
            clsConfigProcess cConf = newSettings();
            Assert.True(cConf.saveConfig(m_sDir));
            Assert.True(cConf.saveFacility(m_sDir));
            Assert.True(cConf.saveDetector(m_sDir));
            Assert.True(cConf.saveCalibrant(m_sDir));
            Assert.True(cConf.saveSystem(m_sDir));
            // Calibration is saved to an explicit file path, while the other sections are saved to
            // the directory.
            Assert.True(cConf.saveCalibration(m_sDir + "calibration.xml"));

            clsConfigProcess cLoad = new clsConfigProcess();
            // ERR_MSG is passed as the assert message, so a failed load shows its error.
            Assert.True(cLoad.loadConfig(m_sDir), cLoad.ERR_MSG);
            Assert.True(cLoad.loadFacility(m_sDir), cLoad.ERR_MSG);
            Assert.True(cLoad.loadDetector(m_sDir), cLoad.ERR_MSG);
            Assert.True(cLoad.loadCalibrant(m_sDir), cLoad.ERR_MSG);
            Assert.True(cLoad.loadSystem(m_sDir), cLoad.ERR_MSG);
            Assert.True(cLoad.loadCalibration(m_sDir + "calibration.xml"), cLoad.ERR_MSG);

            Assert.Equal(1.54, cLoad.CONFIG_INFO.WaveLength);
            Assert.Equal(new PointF(10.5f, 20.25f), cLoad.CONFIG_INFO.Center);
            Assert.Equal("02", cLoad.CONFIG_INFO.CounterFiles[1].No);
            Assert.Equal("b.txt", cLoad.CONFIG_INFO.CounterFiles[1].File);
            Assert.Equal("I1", cLoad.FACILITY_INFO.Facility[0].CounterFile[1].Name);
            Assert.Equal(487, cLoad.DETECTOR_INFO.FileType[0].DetectorType[1].Width);
            Assert.Equal(3.1243, cLoad.CALIBRANT_INFO.Calibrant[0].D[0].Value);
            Assert.Equal("log", cLoad.SYSTEM_INFO.SysLogPath);
            Assert.Equal(250.5, cLoad.CALIBRATION_INFO.Distance);

            cLoad.setConfCali();
            // setConfCali copies the calibration distance into CONFIG_INFO.
            Assert.Equal(250.5, cLoad.CONFIG_INFO.Distance);

            clsConfig cOrig = cLoad.CONFIG_INFO;
            cOrig.Categories.Add(new clsCategoryItem { Type = "sample" });
            cOrig.Range.Add(new clsRangeSpecification { RangeItem = { new clsFileItem() } });
            cOrig.Sub1Samples.Add(new clsSubtractFile());
            cOrig.Sub3Samples.Add(new clsSubtractFile());
            // Clone and the copy constructor must both copy lists and nested objects deeply:
            // editing the copy leaves the original's counter file, categories, range item and
            // subtract files unchanged.
            foreach (clsConfig cCopy in new[] { cOrig.Clone(), new clsConfig(cOrig) })
            {
                cCopy.CounterFiles[1].File = "c.txt";
                cCopy.Categories[0].File.Add("x.tif");
                cCopy.Range[0].RangeItem[0].FileName = "x.tif";
                cCopy.Sub1Samples[0].File = "x.dat";
                cCopy.Sub3Samples[0].File = "x.dat";
                Assert.Equal(new object[] { "b.txt", 0, "", "", "" },
                    new object[] { cOrig.CounterFiles[1].File, cOrig.Categories[0].File.Count, cOrig.Range[0].RangeItem[0].FileName, cOrig.Sub1Samples[0].File, cOrig.Sub3Samples[0].File });
                cCopy.Normalize.Multiplier = 7.5;
                cCopy.Autorun.Mode = 2;
                cCopy.Autorun.OutputFolder = "other";
                // cOrig is cLoad.CONFIG_INFO, so this checks that Normalize and Autorun are
                // separate objects too. The loaded values are a multiplier of 1.0, mode 0 and an
                // empty folder.
                Assert.Equal(new object[] { 1.0, 0, "" }, new object[] { cLoad.CONFIG_INFO.Normalize.Multiplier, cLoad.CONFIG_INFO.Autorun.Mode, cLoad.CONFIG_INFO.Autorun.OutputFolder });
            }
        }

        [Fact]
        public void MissingFileFailsWithMessage()
        {
            clsConfigProcess cConf = new clsConfigProcess();
            Assert.False(cConf.loadDetector(m_sDir));
            // The error names the missing detector.xml, and a missing directory produces the "does
            // not exist" message.
            Assert.Contains("detector.xml", cConf.ERR_MSG);
            Assert.False(cConf.loadConfig(m_sDir + "none" + Path.DirectorySeparatorChar));
            Assert.StartsWith("Error: File does not exist.", cConf.getErrMsg());
        }

        [Fact]
        public void FixSpellRenamesOldExtensionTag()
        {
            // Writes a config.xml that still uses the older "img_extention" tag.
            File.WriteAllText(m_sDir + "config.xml", "<?xml version=\"1.0\"?>\n<config>\n  <wave_length>1.5</wave_length>\n  <img_extention>cbf</img_extention>\n</config>\n");

            clsConfigProcess cConf = new clsConfigProcess();
            // With only config.xml present fixSpell returns false, and once detector.xml is
            // written it returns true. After the call and a load, the value reads as cbf and the
            // file no longer holds the old spelling.
            Assert.False(cConf.fixSpell(m_sDir));
            Assert.True(cConf.loadConfig(m_sDir));
            Assert.Equal("cbf", cConf.CONFIG_INFO.ImgExtension);
            Assert.DoesNotContain("extention", File.ReadAllText(m_sDir + "config.xml"));

            newSettings().saveDetector(m_sDir);
            Assert.True(cConf.fixSpell(m_sDir));
        }

        [Fact]
        public void LookUpsAndSort()
        {
            clsConfigProcess cConf = newSettings();
            clsFacility cFacility = null;
            // The facility is found by its file extension, while an empty name matches nothing.
            Assert.True(cConf.getFacilityInfo("dat", emFacilitySearch.Extension, ref cFacility));
            Assert.Equal("BL40", cFacility.Name);
            Assert.False(cConf.getFacilityInfo("", emFacilitySearch.Name, ref cFacility));

            clsCounterFile cCounter = null;
            Assert.True(cConf.getCounterFileInfo("0102", emCounterFileSearch.Id, ref cCounter));
            Assert.Equal("I1", cCounter.Name);
            Assert.True(cConf.getCounterFileInfo("I0", emCounterFileSearch.Name, ref cCounter));
            Assert.Equal("0101", cCounter.Id);
            Assert.False(cConf.getCounterFileInfo("I9", emCounterFileSearch.Name, ref cCounter));
            // getCounterFileId needs the owning facility's id, and returns "" for the unknown
            // facility "02".
            Assert.Equal("0102", cConf.getCounterFileId("01", "I1"));
            Assert.Equal("", cConf.getCounterFileId("02", "I1"));

            Assert.Equal("100K", cConf.getDetectorType("0101").Name);
            // An unknown detector id returns null. getDetectorTypeIdx returns index 1 because that
            // type matches 487 x 195 within file type "01".
            Assert.Null(cConf.getDetectorType("0102"));
            Assert.True(cConf.checkDetectorTypeCustom("0199"));
            Assert.Equal(1, cConf.getDetectorTypeIdx("01", 487, 195));
            // "tif, cbf" is split on commas with the spaces trimmed, and an empty string yields an
            // empty array.
            Assert.Equal(new[] { "tif", "cbf" }, cConf.getImageExtension("Pilatus", emFileTypeSearch.Name));
            cConf.DETECTOR_INFO.FileType[0].ImgExtension = "";
            Assert.Empty(cConf.getImageExtension("Pilatus", emFileTypeSearch.Name));
            Assert.Equal(emOutputType.d_nm, cConf.getOutputTypeToString("d [nm]"));
            // Text that matches no output type maps to None.
            Assert.Equal(emOutputType.None, cConf.getOutputTypeToString("x"));
            Assert.Equal("2Theta [degree]", cConf.getOutputType(emOutputType.TwoTheta));

            // The search runs over the array it is given, so index 1 reflects the unsorted order.
            Assert.Equal(1, cConf.indexOfCalibrantItem("AgBh", emCalibrantItemSearch.Name, cConf.CALIBRANT_INFO.Calibrant.ToArray()));
            cConf.sortCalibrant();
            Assert.Equal(new[] { "1", "2" }, cConf.CALIBRANT_INFO.Calibrant.ConvertAll(c => c.Id));
            Assert.Equal("CeO2", cConf.getCalibrantName("2"));

            Assert.True(cConf.setFacilityColInfo("BL40", "I1", "I0"));
            // Names map to ids: facility "01", Col0 from I1 and Col1 from I0.
            Assert.Equal(new[] { "01", "0102", "0101" }, new[] { cConf.CONFIG_INFO.FacilityId, cConf.CONFIG_INFO.Col0, cConf.CONFIG_INFO.Col1 });
            Assert.False(cConf.setFacilityColInfo("BL40", "I1", "I9"));
            // A call that fails on the unknown I9 leaves Col1 as it was.
            Assert.Equal("0101", cConf.CONFIG_INFO.Col1);
        }
    }
}
