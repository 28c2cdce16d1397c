/*
 * Reads a resource embedded in an assembly, found by its manifest name, into an array of its
 * lines, and throws when the assembly has no resource by that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace garvoVo.BaseLogic.Helpers
{
    public static class EmbeddedRessourceReader
    {
        // the resource's lines, as File.ReadAllLines gives them
        public static string[] ReadAllLinesFromEmbeddedRessource(string name, Assembly assembly)
        {
            var stream = assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                throw new Exception("No embedded ressource " + name);
            }
            var lines = new List<string>();
            // The using block disposes the reader, and with it the resource stream.
            using (var reader = new StreamReader(stream))
            {
                string line;
                // ReadLine gives null only at the end of the stream.
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }
    }
}
