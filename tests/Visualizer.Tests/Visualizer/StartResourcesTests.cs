using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Resources;
using com.dormetro.windows.Visualizer;
using Xunit;

namespace Visualizer.Tests
{
    public class StartResourcesTests
    {
        // do_changeLang (MainWindow.Functions) and changeLangResource (MainCenterControl) load pack://application:,,,/lang/lang_<code>.xaml.
        private static readonly string[] LanguageCodes = { "en", "zh-tw", "zh-cn", "ja", "fr", "de", "es", "it", "ko", "fi", "nl", "ru", "th", "uk", "pl", "ro" };

        // The pack:// images MainWindow's field initialisers load (MainWindow.xaml.cs).
        private static readonly string[] MainWindowImages =
        {
            "Assets/200911UI/action/action_magnify.png", "Assets/200911UI/action/action_masking_black.png", "Assets/200911UI/action/action_masking_yellow.png",
            "Assets/200911UI/select_cam/img_source_docam.png", "Assets/200911UI/select_cam/img_source_p2v.png", "Assets/200911UI/select_cam/img_source_p2vultra.png",
            "Assets/200911UI/select_cam/img_source_totem120.png", "Assets/200911UI/select_cam/img_source_totem180.png", "Assets/200911UI/select_cam/img_source_totem360.png",
            "Assets/200911UI/select_cam/img_source_uvc.png", "Assets/200911UI/select_cam/img_source_v4k.png", "Assets/200911UI/select_cam/img_source_v4kpro.png",
            "Assets/200911UI/select_cam/img_source_vz1.png", "Assets/200911UI/select_cam/img_source_vzr.png", "Assets/200911UI/select_cam/sw_idoccam.png",
            "Assets/200911UI/select_cam/sw_visualizer.png", "Assets/200911UI/select_cam/sw_whiteboard.png",
            "Assets/200911UI/menu/light.png", "Assets/200911UI/submenu/light_on.png", "Assets/200911UI/menu/freeze.png", "Assets/200911UI/submenu/freeze_on.png",
            "Assets/200911UI/btn/btn_microphone.png", "Assets/200911UI/btn/btn_microphone_mute.png", "Assets/200911UI/btn/btn_drawing_on.png",
            "Assets/200911UI/btn/btn_drawingtool.png", "Assets/200911UI/btn/btn_bluepoint_on.png", "Assets/200911UI/btn/btn_bluepoint.png",
            "Assets/Misc/ai_clarify_on.png", "Assets/Misc/ai_clarify.png",
            "image/basic/share_stream_on.png", "image/v3/stream_share.png", "image/main/arrow_down.png", "image/main/arrow_up.png",
            "image/210903/action/action_snapshot.png", "image/210903/action/action_snapshot_timer.png", "image/210903/action/action_record.png",
            "image/210903/action/action_record_stop.png", "image/210903/action/action_slow_motion.png", "image/210903/action/action_timelapse_stop.png",
            "image/210903/action/action_timelapse.png", "image/210903/action/action_qrcode_on.png", "image/210903/action/action_qrcode.png",
            "image/210903/action/action_live_stop.png", "image/210903/action/action_live.png", "image/210903/btn_pause_on.png", "image/210903/btn_pause.png",
            "image/210903/btn/btn_qr.png", "image/210903/btn/btn_qr_on.png", "image/210903/btn/btn_barcode.png", "image/210903/btn/btn_barcode_on.png",
            "image/210903/btn/btn_makePDF_on.png", "image/210903/btn/btn_makePDF.png",
        };

        [Fact]
        public void TheSoundsLanguagesAndImagesTheStartLooksUpAreInVisualizerExe()
        {
            // Visualizer.exe is found as the assembly holding AppSettings.
            Assembly exe = typeof(AppSettings).Assembly;

            // Properties.Resources: the WAVs MISC.PlaySound hands to a SoundPlayer.
            int sounds = 0;
            // Every non-string static property must return a Stream that SoundPlayer can load.
            foreach (PropertyInfo property in exe.GetType("com.dormetro.windows.Visualizer.Properties.Resources", true).GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (property.PropertyType == typeof(string)) continue;
                sounds++;
                using (Stream wav = Assert.IsAssignableFrom<Stream>(property.GetValue(null)))
                {
                    new SoundPlayer(wav).Load();
                }
                // mono's SoundPlayer.Load only reads the stream; its Play parses the WAV with Mono.Audio.WavData.
                Type wavData = typeof(SoundPlayer).Assembly.GetType("Mono.Audio.WavData");
                // This runs only where the SoundPlayer assembly holds Mono.Audio.WavData.
                if (wavData != null)
                {
                    // A fresh stream is fetched, because the one above has been read and disposed.
                    using (Stream wav = (Stream)property.GetValue(null))
                    {
                        // NonPublic is in the flags so a non-public constructor is found too. A
                        // WAV it cannot parse throws and fails the test.
                        Activator.CreateInstance(wavData, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { wav }, null);
                    }
                }
            }
            // Adding or removing a WAV resource means changing this count.
            Assert.Equal(3, sounds);

            // The WPF resources (keys lower-case): App's and MainWindow's BAML, the language dictionaries, MainWindow's images.
            HashSet<string> keys = new HashSet<string>();
            // WPF puts compiled XAML and resource files in "<assembly>.g.resources".
            using (ResourceReader reader = new ResourceReader(exe.GetManifestResourceStream("Visualizer.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    // An empty entry fails, with its key as the message.
                    Assert.True(((Stream)entry.Value).Length > 0, (string)entry.Key);
                    keys.Add((string)entry.Key);
                }
            }
            // XAML is stored as .baml under lower-case keys, so paths are lower-cased before
            // lookup; for example, "lang/lang_zh-tw.baml".
            List<string> missing = new[] { "src/app.baml", "src/mainwindow.baml" }
                .Concat(LanguageCodes.Select(code => "lang/lang_" + code + ".baml"))
                .Concat(MainWindowImages.Select(path => path.ToLowerInvariant()))
                .Where(key => !keys.Contains(key)).ToList();
            // All missing keys are collected first, so one failure lists every one of them.
            Assert.Empty(missing);
        }
    }
}
