/*
 * Reads feature switches once, from a text file in the process's working directory with one item
 * per line, before any member of the class is first used. Each boolean is true only when some line
 * equals its name exactly. StartTab takes the rest of a line after the "StartTab=" marker. When
 * the file is absent, every flag stays false and Items and StartTab stay null, so callers need no
 * set-up call but must allow for a null Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ModbusEditor.Services
{
    internal static class FeatureSet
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
            StreamReader F;
            if (File.Exists("Features.eff"))
            {
                Items = new List<string>();
                F = new StreamReader("Features.eff");
                {
                    while (!F.EndOfStream)
                        Items.Add(F.ReadLine());
                    F.Close();
                    // List.Contains compares whole lines, case-sensitively: a line "debug" or
                    // "Debug " with a trailing space leaves the flag false, and a line
                    // "StartTab=Setup" does not turn on Setup.
                    FeatureSet.Debug = FeatureSet.Items.Contains("Debug");
                    FeatureSet.ProbeCal = FeatureSet.Items.Contains("ProbeCal");
                    FeatureSet.ControlLoops = FeatureSet.Items.Contains("ControlLoops");
                    FeatureSet.LineHeating = FeatureSet.Items.Contains("LineHeating");
                    FeatureSet.LiveWatch = FeatureSet.Items.Contains("LiveWatch");
                    FeatureSet.ParameterSets = FeatureSet.Items.Contains("ParameterSets");
                    FeatureSet.DataLogging = FeatureSet.Items.Contains("DataLogging");
                    FeatureSet.Setup = FeatureSet.Items.Contains("Setup");
                    FeatureSet.ChangeModelNumber = FeatureSet.Items.Contains("ChangeModelNumber");
                    FeatureSet.PowerGlide = FeatureSet.Items.Contains("PowerGlide");
                    FeatureSet.RMT = FeatureSet.Items.Contains("RMT");
                    FeatureSet.FingerPrinting = FeatureSet.Items.Contains("FingerPrinting");
                    FeatureSet.LineBrick = FeatureSet.Items.Contains("LineBrick");
                    // A line holding the marker anywhere counts, so the last such line wins;
                    // Replace strips every occurrence, so "StartTab=Setup" gives "Setup".
                    foreach (string S in FeatureSet.Items)
                    {
                        if (S.Contains("StartTab="))
                        {
                            FeatureSet.StartTab = S.Replace("StartTab=", "");
                        }
                    }
                }
            }
			if(File.Exists("ExtraFeatures.eff"))
			{
				F = new StreamReader("ExtraFeatures.eff");
				F.Close();
			}
		}
    }
}
