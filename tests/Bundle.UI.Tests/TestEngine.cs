/*
 * Reflection wraps this object in the real WiX Engine, so the extension methods under test go
 * through that wrapper and reach the dictionary through the four implemented calls. Reads follow
 * Burn's buffer protocol: the caller passes a size in characters that counts the terminating null,
 * and a size that is too small is answered with E_MOREDATA plus the size needed. Every other
 * engine call throws, so a test that reaches one fails; Log just does nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bundle.UI.Tests
{
    // Burn's engine as the BA sees it: string variables, [Variable] formatting and bare-variable conditions.
    class TestEngine : IBootstrapperEngine
    {
        /// <summary>
        /// Both are Win32 errors wrapped as HRESULTs; unchecked lets these values, which are above
        /// int.MaxValue as unsigned numbers, be stored as negative ints.
        /// </summary>
        const int E_NOTFOUND = unchecked((int)0x80070490);
        const int E_MOREDATA = unchecked((int)0x800700EA);

        public Dictionary<string, string> Variables { get; } = new Dictionary<string, string>();

        public static Engine Create(TestEngine engine)
        {
            // Engine's constructor is not public, hence the NonPublic binding flags and Activator
            // with explicit arguments.
            return (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { engine }, null);
        }

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!Variables.TryGetValue(wzVariable, out var value))
            {
                return E_NOTFOUND;
            }
            // Example: for "abc", a size of 3 gives back 4 and E_MOREDATA; a size of 4 copies a,
            // b, c and the null terminator as UTF-16 chars.
            if (pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((value + '\0').ToCharArray(), 0, wzValue, value.Length + 1);
            return 0;
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // One pass: each [Name] made of word characters becomes its value, or nothing if it is
            // unset, and a value that itself holds [Other] is not expanded again.
            var formatted = Regex.Replace(wzIn, @"\[(\w+)\]", m => Variables.TryGetValue(m.Groups[1].Value, out var value) ? value : string.Empty);
            if (pcchOut <= formatted.Length)
            {
                pcchOut = formatted.Length + 1;
                return E_MOREDATA;
            }
            // Clear drops anything the caller's builder already held.
            wzOut.Clear().Append(formatted);
            return 0;
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            // Only a bare variable name is understood: it is true when set to anything but empty
            // or "0", and any other expression is looked up as a name and gives false.
            pf = Variables.TryGetValue(wzCondition, out var value) && value != string.Empty && value != "0";
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            // Reads the null-terminated UTF-16 string at the pointer.
            Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public void GetPackageCount(out int pcPackages) => throw new NotImplementedException();
        public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotImplementedException();
        public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotImplementedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotImplementedException();
        public void Log(LogLevel level, string wzMessage) { }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotImplementedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotImplementedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotImplementedException();
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) => throw new NotImplementedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotImplementedException();
        public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotImplementedException();
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotImplementedException();
        public void CloseSplashScreen() => throw new NotImplementedException();
        public void Detect(IntPtr hwndParent) => throw new NotImplementedException();
        public void Plan(LaunchAction action) => throw new NotImplementedException();
        public int Elevate(IntPtr hwndParent) => throw new NotImplementedException();
        public void Apply(IntPtr hwndParent) => throw new NotImplementedException();
        public void Quit(int dwExitCode) => throw new NotImplementedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotImplementedException();
    }
}
