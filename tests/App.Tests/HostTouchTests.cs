/*
 * Checks touch handling and drawing on the host: each test runs a script through AppStartTests and
 * then inspects the printed output, or, for drawing, the PNG files the host writes for named
 * views.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The user's long presses, spinner choices, popups and checkboxes on the host, and the views the app
    /// draws, from the app's start.
    /// </summary>
    public class HostTouchTests
    {
        /// <summary>
        /// A long press on the first event shows its checkbox ticked, and after the Delete action
        /// the raised Tachy event is gone while the login's ST Multi event stays.
        /// </summary>
        [Fact]
        public void LongPressOnAnEventSelectsItAndTheActionBarDeletesIt()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                server.RaiseEvent("ICU-1, High, Tachy 162>140");
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait ST Multi V3, V4",
                    "longitem events_recycler_view 0",
                    "show",
                    "menu Delete",
                    "show"));

                Assert.Contains("cbxSelect CheckBox [x]", output);
                // Cutting at the Delete command's echo leaves only the dump taken after deleting;
                // the earlier dump still contains Tachy.
                var afterDelete = output.Substring(output.IndexOf("> menu Delete"));
                Assert.DoesNotContain("Tachy 162>140", afterDelete);
                Assert.Contains("ST Multi V3, V4", afterDelete);
            }
        }

        [Fact]
        public void CloseClosesTheEventPopupAndOneDismissedWhileHiddenStaysClosed()
        {
            using (var server = AppStartTests.StartEventServer())
            {
                server.RaiseEvent("ICU-1, High, Tachy 162>140");
                var output = AppStartTests.RunHost(AppStartTests.Login("127.0.0.1", server.Port, "casey", "casey123",
                    "wait Tachy 162>140",
                    "item events_recycler_view 0",
                    "wait buttonClose",
                    "tap buttonClose",
                    "show",
                    "item events_recycler_view 0",
                    "tap bedLabel",
                    "menu Messages",
                    "wait screen: CareTouchMainActivity \"Messages\"",
                    "show"));

                // The whole output is the failure message; the text between the close tap's echo
                // and the next item command must hold no dialog line, so the popup is gone after
                // close.
                int closed = output.IndexOf("> tap buttonClose");
                Assert.True(closed > 0, output);
                Assert.DoesNotContain("dialog:", output.Substring(closed, output.IndexOf("> item", closed) - closed));
                // After switching to Messages no dialog shows, although the event was opened again
                // before.
                Assert.DoesNotContain("dialog:", output.Substring(output.IndexOf("> menu Messages")));
            }
        }

        [Fact]
        public void AnOpenBedsNumericAndWaveViewsDrawIntoPngFiles()
        {
            // A fresh temp folder receives the host's PNG files and is deleted in finally even
            // when an assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "caretouch-png-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var output = AppStartTests.RunHost(AppStartTests.Login("mcgdemo", 5280, "demo", string.Empty,
                    "wait screen: MobileCaregiverMainActivity",
                    "tap locationAssignmentsLayout",
                    "wait singleWaveView",
                    "sleep 2",
                    "png single_numeric_view " + Path.Combine(folder, "numeric.png"),
                    "png singleWaveView " + Path.Combine(folder, "wave.png")));

                foreach (var name in new[] { "numeric.png", "wave.png" })
                {
                    using (var bitmap = SKBitmap.Decode(Path.Combine(folder, name)))
                    {
                        // SKBitmap.Decode gives null for a missing or unreadable file, with the
                        // host's output as the failure message; at least one pixel must not be
                        // fully transparent, so an empty image fails.
                        Assert.True(bitmap != null, output);
                        Assert.Contains(bitmap.Pixels, pixel => pixel.Alpha > 0);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TappingACheckboxTicksItAndTakesTheTap()
        {
            // The EULA checkbox is tapped without a server; the dump must show it ticked and the
            // host must not report that no view took the tap.
            var output = AppStartTests.RunHost(AppStartTests.Commands(
                "wait screen: UserLoginActivity",
                "menu loginMenu_eula",
                "wait chkBoxAgree",
                "tap chkBoxAgree",
                "show"));

            Assert.Contains("chkBoxAgree CheckBox [x]", output);
            Assert.DoesNotContain("nothing took the tap", output);
        }
    }
}
