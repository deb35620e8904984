/*
 * Turns on optional features from a plain-text file, read once by the static constructor before
 * any member is first used. Each flag becomes true only if Features.eff in the current working
 * directory has a line exactly equal to its name. StartTab is taken from a StartTab= line. With no
 * file, every flag stays false and both Items and StartTab stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ModbusEditor.Services
{
    static class FeatureSet
    {
        public static bool Debug;
        public static bool ProbeCal;
        public static bool LineHeating;
        public static bool ControlLoops;
        public static bool Setup;
        public static bool LiveWatch;
        public static bool ParameterSets;
        public static bool DataLogging;
        public static bool ChangeModelNumber;
        public static bool FingerPrinting;
        public static bool PowerGlide;
        public static bool LineBrick;
        public static bool RMT;
        public static string StartTab;
        public static List<string> Items;

        static FeatureSet()
        {
            if(File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\Features.eff"))
            {
                Items = new List<string>();
                StreamReader sr = new StreamReader(System.IO.Directory.GetCurrentDirectory() + "\\Features.eff");
                while (!sr.EndOfStream)
                {
                    Items.Add(sr.ReadLine());
                }
                sr.Close();


                // List.Contains compares whole lines case-sensitively, so a line with trailing
                // spaces or different casing leaves the flag false.
                if (Items.Contains("Debug")) Debug = true;
                if (Items.Contains("ProbeCal")) ProbeCal = true;
                if (Items.Contains("ControlLoops")) ControlLoops = true;
                if (Items.Contains("LineHeating")) LineHeating = true;
                if (Items.Contains("LiveWatch")) LiveWatch = true;
                if (Items.Contains("ParameterSets")) ParameterSets = true;
                if (Items.Contains("DataLogging")) DataLogging = true;
                if (Items.Contains("Setup")) Setup = true;
                if (Items.Contains("ChangeModelNumber")) ChangeModelNumber=true;
                if (Items.Contains("PowerGlide")) PowerGlide = true;
                if (Items.Contains("RMT")) RMT = true;
                if (Items.Contains("FingerPrinting")) FingerPrinting = true;
                if (Items.Contains("LineBrick")) LineBrick = true;
                // If several lines hold StartTab=, the last one wins. Replace removes every
                // occurrence of the key, so "StartTab=Setup" gives "Setup".
                foreach (string s in Items)
                {
                    if (s.Contains("StartTab="))
                    {
                        StartTab = s.Replace("StartTab=", "");
                    }
                }
            }
            if (File.Exists(System.IO.Directory.GetCurrentDirectory() + "\\ExtraFeatures.eff"))
            {
                StreamReader sr = new StreamReader(System.IO.Directory.GetCurrentDirectory() + "\\ExtraFeatures.eff");
                sr.Close();
            }
        }
    }
}
