/*
 * Builds Revit families from a product model file named on the command line, then prints the text
 * of each saved family file, nested sub-model families first and the main family last.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using MagiQpdSrv;
using Welvidor.RevitCommonUtils;

namespace FamilyFromModel
{
    /// <summary>
    /// The calling plug-in's and Revit's part: builds the families of a product model with the
    /// stand-in Revit application and prints each saved family.
    /// </summary>
    static class Program
    {
        unsafe static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: FamilyFromModel <model.json> <output folder> <partClassId> <deviceType>");
                return 1;
            }

            int partClassId = int.Parse(args[2]);
            // Part classes 301 and 302 give a radiator family, whose connectors become hydronic
            // pipe connectors; any other id, such as 101, gets duct connectors.
            CProductFamily productFamily = partClassId == 301 || partClassId == 302
                ? new CRadiatorFamily(partClassId, args[3])
                : new CProductFamily(partClassId, args[3]);
            // The converter saves into this folder, so it is created first; an existing folder is
            // left as it is.
            Directory.CreateDirectory(args[1]);

            CQmodel* qm = Module1.load(args[0]);
            using (CQmd2013ToRfa converter = new CQmd2013ToRfa(new Application(), null, "Templates"))
            {
                foreach (string file in converter.createFamilies(qm, "Metric Mechanical Equipment.rft", productFamily, args[1]))
                {
                    Console.WriteLine(File.ReadAllText(file));
                }
            }
            return 0;
        }
    }
}
