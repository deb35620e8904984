/*
 * Creates a uniquely named, empty directory under the system temp folder and returns its path.
 */
using System;
using System.IO;

namespace ModbusEditor.Tests
{
    static class TestFolder
    {
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ModbusEditorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
