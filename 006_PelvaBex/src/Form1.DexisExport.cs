/*
 * Runs when the form closes and pushes images waiting in the per-user local application data
 * folder into another running application by driving its user interface, then shuts this program
 * down. Five blocks each take one file-name pattern, rewrite every matching file in place as BMP
 * data (halving both sides when either side is over 2561 pixels), put the image on the clipboard,
 * and replay keystrokes, clicks and window polling on the target. The sequence replayed depends on
 * the target's install folder and, for the older folder, on the leading digit of a companion
 * executable's file version. Each block counts down its own files so the final file can close the
 * import dialogs differently. ClickScreen performs the mouse clicks, and Callback matches a child
 * window by parent and exact text during a window enumeration.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DirectShowLib;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace PelvaBex
{
    public partial class Form1 : Form, ISampleGrabberCB
    {
        /// <summary>
        /// Close handler that does all the image hand-off before cleanup and exit. It blocks the UI
        /// thread throughout, mostly in Thread.Sleep and polling loops, so the form stays
        /// unresponsive until every file has been processed.
        /// </summary>
        void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Windows file-pattern matching is case-insensitive, so this also picks up lower-case
            // names. An empty folder gives an empty array and the loop below simply does nothing.
            String[] files = Directory.GetFiles(Application.LocalUserAppDataPath, "DEXIS*.BMP");


            // Countdown of files still to come after the current one. It is decremented at the top
            // of each iteration, so it reads 0 while the final file is being handled. With three
            // files it goes 2, 1, 0.
            int dexis = files.Length;

            // SendKeys sends keystrokes to whichever window has focus, so every key sequence below
            // depends on focus being right at this point. The one-second pause lets the focus
            // change settle before the first keystroke.
            Reliable_set_window_to_forground();

            Thread.Sleep(1000);

            foreach (var file in files)
            {
                dexis--;

                Image img_DEXIS_Original;

                // The pixels are copied into a new Bitmap and the file-backed one is disposed.
                // GDI+ keeps a file locked while a Bitmap loaded from it is alive, and the Save
                // below writes back to the same path, which it could not do while the file is
                // still open.
                using (Bitmap bmp = new System.Drawing.Bitmap(file))
                {
                    img_DEXIS_Original = new Bitmap(bmp);
                }

                int owidth = img_DEXIS_Original.Width;
                int oheight = img_DEXIS_Original.Height;

                // Either side above 2561 triggers a half-size copy, e.g. 3000x2000 becomes
                // 1500x1000 (integer division, so 3001 also gives 1500). Smaller images are saved
                // unchanged. In both cases the data is written as BMP under the file's original
                // name and extension.
                if ((owidth > 2561) || (oheight > 2561))
                {
                    System.Drawing.Bitmap b = new Bitmap(img_DEXIS_Original, new System.Drawing.Size(img_DEXIS_Original.Width / 2, img_DEXIS_Original.Height / 2));
                    b.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file)), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    img_DEXIS_Original.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file)), System.Drawing.Imaging.ImageFormat.Bmp);
                }


                // Reloads the file just written, so the clipboard receives the possibly halved
                // image. The copy is made again so that disposing the file-backed bitmap at the
                // end of the using does not invalidate what goes on the clipboard.
                using (Bitmap img_bitmap_dexis2 = new System.Drawing.Bitmap(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file))))
                {
                    System.Drawing.Bitmap img_DEXIS2_Original = new Bitmap(img_bitmap_dexis2);
                    DataObject data_DEXIS2 = new DataObject();
                    data_DEXIS2.SetImage(img_DEXIS2_Original);
                    // copy=true asks for the data to stay on the clipboard after this process
                    // exits. If the clipboard is busy, the call retries up to 20 times with 1000
                    // ms between attempts before throwing.
                    Clipboard.SetDataObject(data_DEXIS2, true, 20, 1000);
                }

                // Looks up the target's main window by class name once per file. The older-layout
                // sequences use it as the coordinate origin for a click and as the parent when
                // searching for child windows.
                IntPtr hWnd_DEXIS3 = FindWindow("GATE_dexis", null);

                // Every process whose main window title starts with the prefix gets the sequence,
                // so two matching instances would each be driven once for the same clipboard
                // image.
                foreach (var process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.StartsWith("DEXIS - "))
                    {
                        // Full path of the process's main executable, compared exactly against the
                        // known install locations below.
                        var DEXIS_PathModul = process.MainModule.FileName;

                        // The install path decides which automation sequence runs: C:\dexis is the
                        // older layout, whose version is read from xpat.exe, and Program Files is
                        // the newer one. The comparison is case-sensitive, so both spellings of
                        // the folder are accepted.
                        if ((DEXIS_PathModul == @"C:\dexis\Dexis.exe") || (DEXIS_PathModul == @"C:\DEXIS\Dexis.exe"))
                        {
                            // The version is always read from this fixed path. A drive-letter case
                            // difference in the process path does not affect it, because Windows
                            // paths are case-insensitive.
                            var exePath = "C:\\DEXIS\\xpat.exe";
                            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                            string DexisVersion2 = myFileVersionInfo.FileVersion;

                            // Only the first character of the file version is checked, so a
                            // version string starting with neither "8" nor "9" runs no automation
                            // for the older layout.
                            if (DexisVersion2.StartsWith("8"))
                            {

                                // The point is in client coordinates of the main window found
                                // above; ClickScreen converts it to screen coordinates before
                                // clicking. The 1.5 s wait gives the target time to open what the
                                // click brings up.
                                ClickScreen(hWnd_DEXIS3, new Point(515, 21));
                                Thread.Sleep(1500);

                                // The import steps only run if a direct child window with exactly
                                // this text exists under the main window. Otherwise the file is
                                // skipped for this process without any keys being sent.
                                if (GetChildWindowHandle("mover", hWnd_DEXIS3) != IntPtr.Zero)
                                {
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(1000);
                                    // Two tabs and Enter are sent into the dialog that opened. The
                                    // loop then polls every 500 ms until no top-level window with
                                    // this caption remains, which waits for the user to finish
                                    // there. If it never closes, this handler never returns.
                                    IntPtr img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");

                                    while (img_handleWnd3 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");
                                    }

                                    // Escape is sent after every file in this branch, unlike the
                                    // version-9 branch, which sends it only after the last file.
                                    SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(1000);
                                }
                            }

                            // A separate if rather than else, but a version string cannot start
                            // with both digits, so at most one of the two branches runs.
                            if (DexisVersion2.StartsWith("9"))
                            {
                                // A single keystroke is sent to the focused window, followed by a
                                // half-second pause before the import pane is searched for as a
                                // child of the main window.
                                SendKeys.SendWait("<");
                                Thread.Sleep(500);

                                // Searches only direct children of the main window for exact
                                // window text. If the pane is absent (for example the keystroke
                                // did not open it), nothing more happens for this file.
                                IntPtr hWnd4 = FindWindowEx(hWnd_DEXIS3, IntPtr.Zero, null, "Import Images");

                                if (hWnd4 != IntPtr.Zero)
                                {
                                    RECT rect = new RECT();
                                    GetClientRect(hWnd4, ref rect);
                                    // Converts the pane's client rectangle to screen
                                    // coordinates; cPoints=2 maps both corners.
                                    MapWindowPoints(hWnd4, IntPtr.Zero, ref rect, 2);

                                    Point p = new Point();

                                    // Offsets from the pane's top-left in screen coordinates: a
                                    // pane whose client area starts at (100, 50) on screen gives
                                    // the click point (357, 435).
                                    p.X = rect.Left + 257;
                                    p.Y = rect.Top + 385;

                                    hWnd4 = WindowFromPoint(p);

                                    // With a null handle ClientToScreen leaves the point
                                    // unchanged, so p is used as the screen point it was mapped to.
                                    ClickScreen(IntPtr.Zero, new Point(p.X, p.Y));

                                    // Same wait pattern as the older sequence: the thread blocks,
                                    // polling every 500 ms, until no window with this caption
                                    // exists.
                                    IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                                    while (img_handleWnd32 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");
                                    }
                                    // Only the last file, when the countdown has reached 0, sends
                                    // Escape after a one-second pause. Earlier files leave the
                                    // target as it is for the next paste.
                                    if (dexis == 0)
                                    {
                                        Thread.Sleep(1000);
                                        SendKeys.SendWait("{ESC}");
                                    }

                                }
                            }
                        }
                        if (DEXIS_PathModul == @"C:\Program Files (x86)\DEXIS\DEXIS.exe" || DEXIS_PathModul == @"C:\Program Files\DEXIS\DEXIS.exe")
                        {
                            _ = process.MainWindowHandle;

                            // The newer layout takes the image through a Ctrl+V paste into the
                            // focused window. The one-second wait gives the target time to open
                            // its assignment dialog before it is looked for.
                            SendKeys.SendWait("^v");
                            Thread.Sleep(1000);

                            // If no window with this caption appears within that second, none of
                            // the button clicks below run.
                            IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                            if (img_handleWnd32 != IntPtr.Zero)
                            {
                                // Countdown of 1 or more means more files follow. The dialog's
                                // Close Window button is pressed directly with BM_CLICK, which
                                // needs no focus or cursor, and "N" then answers the prompt that
                                // follows through the keyboard.
                                if (dexis >= 1)
                                {
                                    IntPtr hWnd = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Close Window");
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                        Thread.Sleep(100);
                                        SendKeys.SendWait("N");

                                    }
                                }
                                // Runs only for the second-to-last file. With three files the
                                // counts are 2, 1, 0: the first file gets Close Window and N, the
                                // second gets Close Window, N and Auto Number, and the last gets
                                // neither, leaving the dialog open.
                                if (dexis == 1)
                                {
                                    IntPtr hWnd3 = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Auto Number");
                                    if (hWnd3 != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd3, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Second pattern; the body repeats the first block step for step with its own
            // countdown, so the last-file rules apply per pattern, not across all patterns.
            String[] files2 = Directory.GetFiles(Application.LocalUserAppDataPath, "IMG_*.JPG");

            int dexis2 = files2.Length;

            foreach (var file2 in files2)
            {
                dexis2--;

                Image img_DEXIS2_Original2;

                using (Bitmap bmp2 = new System.Drawing.Bitmap(file2))
                {
                    img_DEXIS2_Original2 = new Bitmap(bmp2);
                }

                int owidth2 = img_DEXIS2_Original2.Width;
                int oheight2 = img_DEXIS2_Original2.Height;

                // Same 2561 threshold and halving as the first block, and the file is likewise
                // rewritten as BMP data while keeping its extension.
                if ((owidth2 > 2561) || (oheight2 > 2561))
                {
                    System.Drawing.Bitmap b = new Bitmap(img_DEXIS2_Original2, new System.Drawing.Size(img_DEXIS2_Original2.Width / 2, img_DEXIS2_Original2.Height / 2));
                    b.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file2)), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    img_DEXIS2_Original2.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file2)), System.Drawing.Imaging.ImageFormat.Bmp);
                }


                using (Bitmap img_bitmap_dexis2_2 = new System.Drawing.Bitmap(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file2))))
                {
                    System.Drawing.Bitmap img_DEXIS2_Original2_2 = new Bitmap(img_bitmap_dexis2_2);
                    DataObject data_DEXIS2_2 = new DataObject();
                    data_DEXIS2_2.SetImage(img_DEXIS2_Original2_2);
                    Clipboard.SetDataObject(data_DEXIS2_2, true, 20, 1000);
                }

                IntPtr hWnd_DEXIS3 = FindWindow("GATE_dexis", null);


                // Same per-process matching and install-path branching as the first block, using
                // this block's countdown.
                foreach (var process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.StartsWith("DEXIS - "))
                    {
                        var DEXIS_PathModul = process.MainModule.FileName;


                        if ((DEXIS_PathModul == @"C:\dexis\Dexis.exe") || (DEXIS_PathModul == @"C:\DEXIS\Dexis.exe"))
                        {
                            var exePath = "C:\\DEXIS\\xpat.exe";
                            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                            string DexisVersion2 = myFileVersionInfo.FileVersion;

                            if (DexisVersion2.StartsWith("8"))
                            {

                                ClickScreen(hWnd_DEXIS3, new Point(515, 21));
                                Thread.Sleep(1500);

                                if (GetChildWindowHandle("mover", hWnd_DEXIS3) != IntPtr.Zero)
                                {
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(1000);
                                    IntPtr img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");

                                    while (img_handleWnd3 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");
                                    }

                                    SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(1000);
                                }
                            }

                            if (DexisVersion2.StartsWith("9"))
                            {
                                SendKeys.SendWait("<");
                                Thread.Sleep(500);

                                IntPtr hWnd4 = FindWindowEx(hWnd_DEXIS3, IntPtr.Zero, null, "Import Images");

                                if (hWnd4 != IntPtr.Zero)
                                {
                                    RECT rect = new RECT();
                                    GetClientRect(hWnd4, ref rect);
                                    MapWindowPoints(hWnd4, IntPtr.Zero, ref rect, 2);

                                    Point p = new Point();

                                    p.X = rect.Left + 257;
                                    p.Y = rect.Top + 385;

                                    hWnd4 = WindowFromPoint(p);

                                    ClickScreen(IntPtr.Zero, new Point(p.X, p.Y));

                                    IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                                    while (img_handleWnd32 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");
                                    }
                                    // Escape for the older layout's version-9 sequence is sent
                                    // only when this pattern's last file has been handled.
                                    if (dexis2 == 0)
                                    {
                                        Thread.Sleep(1000);
                                        SendKeys.SendWait("{ESC}");
                                    }

                                }
                            }
                        }
                        if (DEXIS_PathModul == @"C:\Program Files (x86)\DEXIS\DEXIS.exe" || DEXIS_PathModul == @"C:\Program Files\DEXIS\DEXIS.exe")
                        {
                            _ = process.MainWindowHandle;

                            SendKeys.SendWait("^v");
                            Thread.Sleep(1000);

                            IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                            if (img_handleWnd32 != IntPtr.Zero)
                            {
                                if (dexis2 >= 1)
                                {
                                    IntPtr hWnd = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Close Window");
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                        Thread.Sleep(100);
                                        SendKeys.SendWait("N");

                                    }
                                }
                                if (dexis2 == 1)
                                {
                                    IntPtr hWnd3 = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Auto Number");
                                    if (hWnd3 != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd3, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                    }
                                }
                            }
                        }
                    }
                }
            }



            // Third pattern, processed exactly like the first two with an independent countdown.
            String[] files3 = Directory.GetFiles(Application.LocalUserAppDataPath, "iPhoneSnap*.jpg");

            int dexis3 = files3.Length;

            foreach (var file3 in files3)
            {
                dexis3--;

                Image img_DEXIS3_Original;

                using (Bitmap bmp3 = new System.Drawing.Bitmap(file3))
                {
                    img_DEXIS3_Original = new Bitmap(bmp3);
                }

                int owidth3 = img_DEXIS3_Original.Width;
                int oheight3 = img_DEXIS3_Original.Height;

                if ((owidth3 > 2561) || (oheight3 > 2561))
                {
                    System.Drawing.Bitmap b = new Bitmap(img_DEXIS3_Original, new System.Drawing.Size(img_DEXIS3_Original.Width / 2, img_DEXIS3_Original.Height / 2));
                    b.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file3)), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    img_DEXIS3_Original.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file3)), System.Drawing.Imaging.ImageFormat.Bmp);
                }

                using (Bitmap img_bitmap_dexis3_2 = new System.Drawing.Bitmap(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file3))))
                {
                    System.Drawing.Bitmap img_DEXIS3_Original2_2 = new Bitmap(img_bitmap_dexis3_2);
                    DataObject data_DEXIS3_2 = new DataObject();
                    data_DEXIS3_2.SetImage(img_DEXIS3_Original2_2);
                    Clipboard.SetDataObject(data_DEXIS3_2, true, 20, 1000);
                }

                IntPtr hWnd_DEXIS3 = FindWindow("GATE_dexis", null);


                foreach (var process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.StartsWith("DEXIS - "))
                    {
                        var DEXIS_PathModul = process.MainModule.FileName;


                        if ((DEXIS_PathModul == @"C:\dexis\Dexis.exe") || (DEXIS_PathModul == @"C:\DEXIS\Dexis.exe"))
                        {
                            var exePath = "C:\\DEXIS\\xpat.exe";
                            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                            string DexisVersion2 = myFileVersionInfo.FileVersion;

                            if (DexisVersion2.StartsWith("8"))
                            {

                                ClickScreen(hWnd_DEXIS3, new Point(515, 21));
                                Thread.Sleep(1500);

                                if (GetChildWindowHandle("mover", hWnd_DEXIS3) != IntPtr.Zero)
                                {
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(1000);
                                    IntPtr img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");

                                    while (img_handleWnd3 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");
                                    }

                                    SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(1000);
                                }
                            }

                            if (DexisVersion2.StartsWith("9"))
                            {
                                SendKeys.SendWait("<");
                                Thread.Sleep(500);

                                IntPtr hWnd4 = FindWindowEx(hWnd_DEXIS3, IntPtr.Zero, null, "Import Images");

                                if (hWnd4 != IntPtr.Zero)
                                {
                                    RECT rect = new RECT();
                                    GetClientRect(hWnd4, ref rect);
                                    MapWindowPoints(hWnd4, IntPtr.Zero, ref rect, 2);

                                    Point p = new Point();

                                    p.X = rect.Left + 257;
                                    p.Y = rect.Top + 385;

                                    hWnd4 = WindowFromPoint(p);

                                    ClickScreen(IntPtr.Zero, new Point(p.X, p.Y));

                                    IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                                    while (img_handleWnd32 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");
                                    }
                                    // Last-file check for the third pattern's version-9 sequence.
                                    if (dexis3 == 0)
                                    {
                                        Thread.Sleep(1000);
                                        SendKeys.SendWait("{ESC}");
                                    }

                                }
                            }
                        }
                        if (DEXIS_PathModul == @"C:\Program Files (x86)\DEXIS\DEXIS.exe" || DEXIS_PathModul == @"C:\Program Files\DEXIS\DEXIS.exe")
                        {
                            _ = process.MainWindowHandle;

                            SendKeys.SendWait("^v");
                            Thread.Sleep(1000);

                            IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                            if (img_handleWnd32 != IntPtr.Zero)
                            {
                                // Close Window and N for every third-pattern file except the last;
                                // Auto Number follows below only for the second-to-last.
                                if (dexis3 >= 1)
                                {
                                    IntPtr hWnd = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Close Window");
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                        Thread.Sleep(100);
                                        SendKeys.SendWait("N");

                                    }
                                }
                                if (dexis3 == 1)
                                {
                                    IntPtr hWnd3 = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Auto Number");
                                    if (hWnd3 != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd3, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fourth pattern, same steps; unlike the other blocks, each iteration ends with an
            // extra one-second pause.
            String[] files4 = Directory.GetFiles(Application.LocalUserAppDataPath, "Snowy*.jpg");

            int dexis4 = files4.Length;

            foreach (var file4 in files4)
            {
                dexis4--;

                Image img_DEXIS4_Original;

                using (Bitmap bmp4 = new System.Drawing.Bitmap(file4))
                {
                    img_DEXIS4_Original = new Bitmap(bmp4);
                }

                int owidth4 = img_DEXIS4_Original.Width;
                int oheight4 = img_DEXIS4_Original.Height;

                if ((owidth4 > 2561) || (oheight4 > 2561))
                {
                    System.Drawing.Bitmap b = new Bitmap(img_DEXIS4_Original, new System.Drawing.Size(img_DEXIS4_Original.Width / 2, img_DEXIS4_Original.Height / 2));
                    b.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file4)), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    img_DEXIS4_Original.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file4)), System.Drawing.Imaging.ImageFormat.Bmp);
                }

                using (Bitmap img_bitmap_dexis4_2 = new System.Drawing.Bitmap(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file4))))
                {
                    System.Drawing.Bitmap img_DEXIS4_Original2_2 = new Bitmap(img_bitmap_dexis4_2);
                    DataObject data_DEXIS4_2 = new DataObject();
                    data_DEXIS4_2.SetImage(img_DEXIS4_Original2_2);
                    Clipboard.SetDataObject(data_DEXIS4_2, true, 20, 1000);
                }

                IntPtr hWnd_DEXIS3 = FindWindow("GATE_dexis", null);


                foreach (var process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.StartsWith("DEXIS - "))
                    {
                        var DEXIS_PathModul = process.MainModule.FileName;


                        if ((DEXIS_PathModul == @"C:\dexis\Dexis.exe") || (DEXIS_PathModul == @"C:\DEXIS\Dexis.exe"))
                        {
                            var exePath = "C:\\DEXIS\\xpat.exe";
                            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                            string DexisVersion2 = myFileVersionInfo.FileVersion;

                            if (DexisVersion2.StartsWith("8"))
                            {

                                ClickScreen(hWnd_DEXIS3, new Point(515, 21));
                                Thread.Sleep(1500);

                                if (GetChildWindowHandle("mover", hWnd_DEXIS3) != IntPtr.Zero)
                                {
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(1000);
                                    IntPtr img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");

                                    while (img_handleWnd3 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");
                                    }

                                    SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(1000);
                                }
                            }

                            if (DexisVersion2.StartsWith("9"))
                            {
                                SendKeys.SendWait("<");
                                Thread.Sleep(500);

                                IntPtr hWnd4 = FindWindowEx(hWnd_DEXIS3, IntPtr.Zero, null, "Import Images");

                                if (hWnd4 != IntPtr.Zero)
                                {
                                    RECT rect = new RECT();
                                    GetClientRect(hWnd4, ref rect);
                                    MapWindowPoints(hWnd4, IntPtr.Zero, ref rect, 2);

                                    Point p = new Point();

                                    p.X = rect.Left + 257;
                                    p.Y = rect.Top + 385;

                                    hWnd4 = WindowFromPoint(p);

                                    ClickScreen(IntPtr.Zero, new Point(p.X, p.Y));

                                    IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                                    while (img_handleWnd32 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");
                                    }
                                    if (dexis4 == 0)
                                    {
                                        Thread.Sleep(1000);
                                        SendKeys.SendWait("{ESC}");
                                    }

                                }
                            }
                        }
                        if (DEXIS_PathModul == @"C:\Program Files (x86)\DEXIS\DEXIS.exe" || DEXIS_PathModul == @"C:\Program Files\DEXIS\DEXIS.exe")
                        {
                            _ = process.MainWindowHandle;

                            SendKeys.SendWait("^v");
                            Thread.Sleep(1000);

                            IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                            if (img_handleWnd32 != IntPtr.Zero)
                            {
                                if (dexis4 >= 1)
                                {
                                    IntPtr hWnd = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Close Window");
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                        Thread.Sleep(100);
                                        SendKeys.SendWait("N");

                                    }
                                }
                                if (dexis4 == 1)
                                {
                                    IntPtr hWnd3 = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Auto Number");
                                    if (hWnd3 != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd3, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                    }
                                }
                            }
                        }
                    }
                }
                // Extra pause after each file of the fourth pattern, giving the target more time
                // before the next clipboard image is set.
                Thread.Sleep(1000);
            }

            // Fifth and last pattern, same steps with its own countdown and no trailing pause.
            String[] files5 = Directory.GetFiles(Application.LocalUserAppDataPath, "Airnef*.jpg");

            int dexis5 = files5.Length;

            foreach (var file5 in files5)
            {
                dexis5--;

                Image img_DEXIS5_Original;

                using (Bitmap bmp5 = new System.Drawing.Bitmap(file5))
                {
                    img_DEXIS5_Original = new Bitmap(bmp5);
                }

                int owidth5 = img_DEXIS5_Original.Width;
                int oheight5 = img_DEXIS5_Original.Height;

                if ((owidth5 > 2561) || (oheight5 > 2561))
                {
                    System.Drawing.Bitmap b = new Bitmap(img_DEXIS5_Original, new System.Drawing.Size(img_DEXIS5_Original.Width / 2, img_DEXIS5_Original.Height / 2));
                    b.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file5)), System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    img_DEXIS5_Original.Save(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file5)), System.Drawing.Imaging.ImageFormat.Bmp);
                }

                using (Bitmap img_bitmap_dexis5_2 = new System.Drawing.Bitmap(Path.Combine(Application.LocalUserAppDataPath, Path.GetFileName(file5))))
                {
                    System.Drawing.Bitmap img_DEXIS5_Original2_2 = new Bitmap(img_bitmap_dexis5_2);
                    DataObject data_DEXIS5_2 = new DataObject();
                    data_DEXIS5_2.SetImage(img_DEXIS5_Original2_2);
                    Clipboard.SetDataObject(data_DEXIS5_2, true, 20, 1000);
                }

                IntPtr hWnd_DEXIS3 = FindWindow("GATE_dexis", null);


                foreach (var process in Process.GetProcesses())
                {
                    if (process.MainWindowTitle.StartsWith("DEXIS - "))
                    {
                        var DEXIS_PathModul = process.MainModule.FileName;


                        if ((DEXIS_PathModul == @"C:\dexis\Dexis.exe") || (DEXIS_PathModul == @"C:\DEXIS\Dexis.exe"))
                        {
                            var exePath = "C:\\DEXIS\\xpat.exe";
                            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);
                            string DexisVersion2 = myFileVersionInfo.FileVersion;

                            if (DexisVersion2.StartsWith("8"))
                            {

                                ClickScreen(hWnd_DEXIS3, new Point(515, 21));
                                Thread.Sleep(1500);

                                if (GetChildWindowHandle("mover", hWnd_DEXIS3) != IntPtr.Zero)
                                {
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{TAB}");
                                    Thread.Sleep(100);
                                    SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(1000);
                                    IntPtr img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");

                                    while (img_handleWnd3 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd3 = FindWindowByCaption(IntPtr.Zero, "Tooth:");
                                    }

                                    SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(1000);
                                }
                            }

                            if (DexisVersion2.StartsWith("9"))
                            {
                                SendKeys.SendWait("<");
                                Thread.Sleep(500);

                                IntPtr hWnd4 = FindWindowEx(hWnd_DEXIS3, IntPtr.Zero, null, "Import Images");

                                if (hWnd4 != IntPtr.Zero)
                                {
                                    RECT rect = new RECT();
                                    GetClientRect(hWnd4, ref rect);
                                    MapWindowPoints(hWnd4, IntPtr.Zero, ref rect, 2);

                                    Point p = new Point();

                                    p.X = rect.Left + 257;
                                    p.Y = rect.Top + 385;

                                    hWnd4 = WindowFromPoint(p);

                                    ClickScreen(IntPtr.Zero, new Point(p.X, p.Y));

                                    IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                                    while (img_handleWnd32 != IntPtr.Zero)
                                    {
                                        Thread.Sleep(500);
                                        img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");
                                    }
                                    // Last-file Escape for the fifth pattern's version-9 sequence.
                                    if (dexis5 == 0)
                                    {
                                        Thread.Sleep(1000);
                                        SendKeys.SendWait("{ESC}");
                                    }

                                }
                            }
                        }
                        if (DEXIS_PathModul == @"C:\Program Files (x86)\DEXIS\DEXIS.exe" || DEXIS_PathModul == @"C:\Program Files\DEXIS\DEXIS.exe")
                        {
                            _ = process.MainWindowHandle;

                            SendKeys.SendWait("^v");
                            Thread.Sleep(1000);

                            IntPtr img_handleWnd32 = FindWindowByCaption(IntPtr.Zero, "Assign Teeth:");

                            if (img_handleWnd32 != IntPtr.Zero)
                            {
                                if (dexis5 >= 1)
                                {
                                    IntPtr hWnd = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Close Window");
                                    if (hWnd != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                        Thread.Sleep(100);
                                        SendKeys.SendWait("N");

                                    }
                                }
                                // Auto Number for the fifth pattern's second-to-last file; the
                                // last file again gets neither button.
                                if (dexis5 == 1)
                                {
                                    IntPtr hWnd3 = FindWindowEx(img_handleWnd32, IntPtr.Zero, null, "Auto Number");
                                    if (hWnd3 != IntPtr.Zero)
                                    {
                                        _ = SendMessage(hWnd3, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                                    }
                                }
                            }
                        }
                    }
                }

            }




            // Cleanup starts only after all five blocks have returned, so any blocking wait above
            // delays the release of the form's resources.
            Dispose();

            // Each pointer is freed once and then set to zero, so a repeated pass through this
            // code does not free the same memory twice.
            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip);
                m_ip = IntPtr.Zero;
            }
            if (m_ip2 != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip2);
                m_ip2 = IntPtr.Zero;
            }
            // Saved as false on this shutdown path, so the persisted setting reads false on the
            // next start after the handler has run to completion.
            Properties.Settings.Default.DidCrash = false;
            Properties.Settings.Default.Save();
            // Ends the message loop once settings are saved; the order matters because work placed
            // after this call would run as the application is shutting down.
            Application.Exit();


        }
        /// <summary>
        /// Loads an image file into a Bitmap that does not depend on the file. FileMode.Open throws
        /// if the file does not exist.
        /// </summary>
        public Bitmap ConvertToBitmap(string fileName)
        {
            Bitmap bitmap;

            // Image.FromStream needs its stream to stay open for the image's lifetime, so a new
            // Bitmap is copied out before the using closes the stream.
            using (Stream bmpStream = System.IO.File.Open(fileName, System.IO.FileMode.Open))
            {
                Image image = Image.FromStream(bmpStream);

                // The copy owns its own pixels, so the returned bitmap is still valid after the
                // stream is closed.
                bitmap = new Bitmap(image);

            }

            return bitmap;
        }
        /// <summary>
        /// Clicks the left mouse button at a point given in client coordinates of W_Handle, then
        /// puts the cursor back where it was. Callers pass a zero handle when the point is already
        /// in screen coordinates.
        /// </summary>
        public static void ClickScreen(IntPtr W_Handle, Point C_Point)
        {
            Point Save_Cursor_Position = Cursor.Position;
            // C_Point is passed by ref and converted to screen coordinates in place. The result is
            // discarded, so a failed conversion still moves the cursor to the unconverted point.
            _ = ClientToScreen(W_Handle, ref C_Point);
            Cursor.Position = new Point(C_Point.X, C_Point.Y); ;
            Thread.Sleep(100);

            // Type 0 marks a mouse input. No coordinates or absolute-move flag are set, so the
            // down and up events act at the cursor's current position, which is why the cursor is
            // moved and given 100 ms to settle first.
            INPUT Mouse_Down = new INPUT();
            Mouse_Down.Type = 0;
            Mouse_Down.Data.Mouse.Flags = (int)(MOUSEEVENTF.LEFTDOWN);

            INPUT Mouse_Up = new INPUT();
            Mouse_Up.Type = 0;
            Mouse_Up.Data.Mouse.Flags = (int)(MOUSEEVENTF.LEFTUP);

            INPUT[] InputData = { Mouse_Down, Mouse_Up };
            // Both events go in one SendInput call so they are delivered together as one click.
            // The size argument must be the marshalled size of the INPUT struct or the call fails.
            _ = SendInput((uint)InputData.Length, InputData, Marshal.SizeOf(typeof(INPUT)));

            //put mouse back
            Cursor.Position = Save_Cursor_Position;
        }
        /// <summary>
        /// Window-enumeration callback that finds a window by parent and exact text. Returning
        /// false stops the enumeration once a match is stored, and true keeps it going.
        /// </summary>
        static bool Callback(IntPtr currentWindowHandle, ref SearchData searchData)
        {
            bool continueEnumeration = true;

            // Only windows whose immediate parent is the search parent qualify, so deeper
            // descendants with the same text are ignored.
            if (GetParent(currentWindowHandle) == searchData.ParentHandle)
            {
                // Window text is read into a 1024-character buffer. Longer titles come back
                // truncated and therefore cannot equal a longer search text.
                var windowTextStringBuilder = new StringBuilder(1024);
                _ = GetWindowText(currentWindowHandle, windowTextStringBuilder, windowTextStringBuilder.Capacity);
                if (windowTextStringBuilder.ToString() == searchData.WindowText)
                {
                    // The handle is written back through the ref SearchData, which is how the
                    // enumerating caller receives the result after the enumeration stops.
                    searchData.ResultHandle = currentWindowHandle;
                    continueEnumeration = false;
                }
            }
            return continueEnumeration;
        }
    }
}
