// Stand-in for the CodeMeter runtime's .NET API and the CM-Sticks attached to it, which these machines lack.
// Written from CmUpdate's calls, with only the members it calls. The attached sticks are read from the text
// file that the environment variable CODEMETER_STICKS names (no variable or no file: no stick attached),
// one line a stick: "<box mask>-<serial number> <firm code>=<FirmUpdateCounter> ...".
// A remote update file applied to a stick is text: a line "[Update <mask>-<serial> <firm code>]" and a line
// "FirmUpdateCounter=<n>"; it moves that firm code's counter from n to n+1 and the stick file is written back.
using System;
using System.Collections.Generic;
using System.IO;

namespace CodeMeter
{
    public enum CmAccessOption { StandardAccess }
    public enum CmGetBoxesOption { IncludeFieldFirmware }
    public enum CmGetInfoOption { GetBoxInfo }
    public enum CmGetBoxContentsOption { Standard }
    public enum CmGetLastErrorTextOption { Standard }

    public class CmAccess
    {
        [Flags]
        public enum Option { FindFirstControl = 1 }

        public Option Ctrl;
        public uint FirmCode;
    }

    public class CmBoxInfo
    {
        public ushort BoxMask;
        public uint SerialNumber;
    }

    public class CmBoxEntry
    {
        public uint FirmCode;
        public uint FirmUpdateCounter;
    }

    public class HCMSysEntry
    {
        internal CmBoxInfo Box;
        internal bool Released;
    }

    public class Api
    {
        private const string cUpdWord = "[Update ";
        private const string cFucWord = "FirmUpdateCounter=";
        private const string cSticksVariable = "CODEMETER_STICKS";

        private string mLastError = "";

        // One attached stick: its box and, for each firm code it holds, that firm code's FirmUpdateCounter.
        private class Stick
        {
            public CmBoxInfo Box = new CmBoxInfo();
            public SortedDictionary<uint, uint> Counters = new SortedDictionary<uint, uint>();

            public string Number
            {
                get { return Box.BoxMask + "-" + Box.SerialNumber; }
            }
        }

        public HCMSysEntry CmAccess(CmAccessOption option, CmAccess access)
        {
            foreach (Stick stick in ReadSticks())
            {
                if (stick.Counters.ContainsKey(access.FirmCode))
                {
                    return new HCMSysEntry { Box = stick.Box };
                }
            }
            mLastError = string.Format("No CM-Stick with firm code {0} is attached.", access.FirmCode);
            return null;
        }

        public CmBoxInfo[] CmGetBoxes(HCMSysEntry handle, CmGetBoxesOption option)
        {
            return ReadSticks().ConvertAll(stick => stick.Box).ToArray();
        }

        public object CmGetInfo(HCMSysEntry handle, CmGetInfoOption option)
        {
            Stick stick = HandleStick(ReadSticks(), handle);
            return stick == null ? null : stick.Box;
        }

        public CmBoxEntry[] CmGetBoxContents(HCMSysEntry handle, CmGetBoxContentsOption option, uint procedure, CmBoxInfo box)
        {
            List<CmBoxEntry> entries = new List<CmBoxEntry>();
            List<Stick> sticks = ReadSticks();
            Stick stick = HandleStick(sticks, handle) == null ? null : FindStick(sticks, box);
            if (stick != null)
            {
                foreach (KeyValuePair<uint, uint> counter in stick.Counters)
                {
                    entries.Add(new CmBoxEntry { FirmCode = counter.Key, FirmUpdateCounter = counter.Value });
                }
            }
            return entries.ToArray();
        }

        public bool CmSetRemoteUpdate(HCMSysEntry handle, string fileName)
        {
            List<Stick> sticks = ReadSticks();
            Stick stick = HandleStick(sticks, handle);
            if (stick == null) return false;
            string[] target = null;
            uint n = 0;
            bool counterFound = false;
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.StartsWith(cUpdWord) && line.EndsWith("]"))
                {
                    target = line.Substring(cUpdWord.Length, line.Length - cUpdWord.Length - 1).Split(' ');
                }
                else if (line.StartsWith(cFucWord))
                {
                    counterFound = uint.TryParse(line.Substring(cFucWord.Length), out n);
                }
            }
            uint firmCode = 0;
            uint current;
            if (target == null || target.Length != 2 || !uint.TryParse(target[1], out firmCode) || !counterFound)
            {
                mLastError = "The file is not a remote update file.";
            }
            else if (target[0] != stick.Number)
            {
                mLastError = string.Format("The update file is for CM-Stick {0}, not for {1}.", target[0], stick.Number);
            }
            else if (!stick.Counters.TryGetValue(firmCode, out current))
            {
                mLastError = string.Format("CM-Stick {0} holds no firm code {1}.", stick.Number, firmCode);
            }
            else if (current != n)
            {
                mLastError = string.Format("The update file's FirmUpdateCounter {0} does not match the CM-Stick's {1}.", n, current);
            }
            else
            {
                stick.Counters[firmCode] = n + 1;
                WriteSticks(sticks);
                return true;
            }
            return false;
        }

        public void CmRelease(HCMSysEntry handle)
        {
            handle.Released = true;
        }

        public string CmGetLastErrorText(CmGetLastErrorTextOption option)
        {
            return mLastError;
        }

        // The stick that a handle names, while the handle is valid and the stick attached.
        private Stick HandleStick(List<Stick> sticks, HCMSysEntry handle)
        {
            if (handle == null || handle.Released)
            {
                mLastError = "Invalid handle.";
                return null;
            }
            Stick stick = FindStick(sticks, handle.Box);
            if (stick == null) mLastError = "The CM-Stick is no longer attached.";
            return stick;
        }

        private static Stick FindStick(List<Stick> sticks, CmBoxInfo box)
        {
            return sticks.Find(stick => stick.Box.BoxMask == box.BoxMask && stick.Box.SerialNumber == box.SerialNumber);
        }

        private static List<Stick> ReadSticks()
        {
            List<Stick> sticks = new List<Stick>();
            string path = Environment.GetEnvironmentVariable(cSticksVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return sticks;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                string[] number = parts[0].Split('-');
                Stick stick = new Stick();
                stick.Box.BoxMask = ushort.Parse(number[0]);
                stick.Box.SerialNumber = uint.Parse(number[1]);
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] counter = parts[i].Split('=');
                    stick.Counters[uint.Parse(counter[0])] = uint.Parse(counter[1]);
                }
                sticks.Add(stick);
            }
            return sticks;
        }

        private static void WriteSticks(List<Stick> sticks)
        {
            List<string> lines = new List<string>();
            foreach (Stick stick in sticks)
            {
                string line = stick.Number;
                foreach (KeyValuePair<uint, uint> counter in stick.Counters)
                {
                    line += " " + counter.Key + "=" + counter.Value;
                }
                lines.Add(line);
            }
            File.WriteAllLines(Environment.GetEnvironmentVariable(cSticksVariable), lines);
        }
    }
}
