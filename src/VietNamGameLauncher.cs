/*
 * Starts the game executable in the launcher's own folder, first running a setup batch file when a
 * machine-wide registry record is missing, unreadable or points at another folder. It then writes
 * per-user browser zone and DPI compatibility settings before launching the game.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

internal class VietNamGameLauncher
{
    [STAThread]
    static void Main()
    {
        // BaseDirectory ends with a backslash, so trimming it turns "C:\Games\GB\" into
        // "C:\Games\GB" to match the trimmed Location value below.
        string gameDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        string gameExe = Path.Combine(gameDir, "VietNam.exe");
        string iniBat = Path.Combine(gameDir, "1_Fix_Loi_Lan_Dau.bat");

        if (!File.Exists(gameExe))
        {
            MessageBox.Show("Khong tim thay VietNam.exe trong thu muc game!", "GunBound VietNam", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        bool needIniFix = false;

        try
        {
            // Opening with write access can throw without administrator rights, and the catch then
            // treats that as needing the fix.
            using (RegistryKey vi = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Win\vi", true))
            {
                if (vi == null)
                {
                    needIniFix = true;
                }
                else
                {
                    string location = vi.GetValue("Location") as string ?? "";
                    object version = vi.GetValue("Version");
                    // A Version value that cannot be converted to an integer throws here, which is
                    // also handled by the catch.
                    if (!string.Equals(location.TrimEnd('\\'), gameDir, StringComparison.OrdinalIgnoreCase) || version == null || Convert.ToInt32(version) != 1)
                    {
                        needIniFix = true;
                    }
                }
            }
        }
        catch
        {
            needIniFix = true;
        }

        if (needIniFix && File.Exists(iniBat))
        {
            // The batch file gets the "auto" argument. The extra outer quotes are stripped by cmd
            // /c, which keeps a batch path containing spaces intact.
            ProcessStartInfo iniPsi = new ProcessStartInfo("cmd.exe", "/c \"\"" + iniBat + "\" auto\"");
            iniPsi.WorkingDirectory = gameDir;
            iniPsi.UseShellExecute = true;
            iniPsi.WindowStyle = ProcessWindowStyle.Hidden;
            Process iniProcess = Process.Start(iniPsi);
            if (iniProcess != null)
            {
                // Waiting lets the batch file finish before the game starts.
                iniProcess.WaitForExit();
            }
        }

        try
        {
            // CreateSubKey opens the key or creates it under the current user, so no elevation is
            // needed.
            using (RegistryKey zone = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges\GBVN"))
            {
                if (zone != null)
                {
                    zone.SetValue(":Range", "203.0.113.21", RegistryValueKind.String);
                    // Setting "http" to 1 maps http traffic for this range to the Local Intranet
                    // zone.
                    zone.SetValue("http", 1, RegistryValueKind.DWord);
                }
            }

            using (RegistryKey layers = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers"))
            {
                if (layers != null)
                {
                    string dpiLayer = "~ HIGHDPIAWARE";
                    layers.SetValue(Path.Combine(gameDir, "VietNam.KGs"), dpiLayer, RegistryValueKind.String);
                    layers.SetValue(Path.Combine(gameDir, "VietNam.exe"), dpiLayer, RegistryValueKind.String);
                }
            }
        }
        catch
        {
        }

        // Setting the variable in this process lets the game, started without the shell, inherit
        // the compatibility layer.
        Environment.SetEnvironmentVariable("__COMPAT_LAYER", "HIGHDPIAWARE");
        ProcessStartInfo psi = new ProcessStartInfo(gameExe);
        psi.WorkingDirectory = gameDir;
        psi.UseShellExecute = false;
        Process.Start(psi);
    }
}
