/*
 * Tests that a JSON model, copied to a fresh temp folder and optionally edited first, converts
 * through CQmd2013ToRfa into family listings with the expected lines. Build reads model.json from
 * the test output folder, applies the edit to the parsed copy, writes it out, loads it with
 * Module1.load and reads each file that createFamilies returns. Each test calls Build on its own,
 * so edits never leak between tests. The tests then check parameters, LOD formulas, nesting,
 * connectors and visibility bindings by matching whole lines or line prefixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using MagiQpdSrv;
using Newtonsoft.Json.Linq;
using Welvidor.RevitCommonUtils;
using Xunit;

namespace Security.Tests
{
    public class FamilyFromModelTests
    {
        /// <summary>
        /// Builds the families of the example's model, changed as given, as the example does, and
        /// returns the listing of each saved family, the main family last.
        /// </summary>
        private static unsafe List<string[]> Build(CProductFamily productFamily, Action<JObject> change = null)
        {
            // model.json must be copied beside the test assembly, since it is read from the base
            // directory.
            JObject model = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json")));
            // The edit works on the parsed copy only, so the source model stays the same for every
            // other test.
            change?.Invoke(model);
            // A new Guid folder per call keeps the outputs of different calls apart.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "model.json"), model.ToString());

            // The written copy is loaded, so the converter sees the edited model.
            CQmodel* qm = Module1.load(Path.Combine(folder, "model.json"));
            using (CQmd2013ToRfa converter = new CQmd2013ToRfa(new Application(), null, "Templates"))
            {
                // ToList forces every listing to be read before the using block disposes the
                // converter.
                return converter.createFamilies(qm, "Metric Mechanical Equipment.rft", productFamily, folder).Select(File.ReadAllLines).ToList();
            }
        }

        [Fact]
        public void MainFamilyHoldsTypeParametersPlanesSolidsAndConnectors()
        {
            // Last is the main family, per Build's ordering.
            string[] family = Build(new CProductFamily(400, "X")).Last();

            Assert.Contains("Type AHU 600", family);
            Assert.Contains("Parameter CZON1 YesNo PG_VISIBILITY type AHU 600=1", family);
            Assert.Contains("Parameter W Length PG_GEOMETRY type AHU 600=1 formula L / 2", family);
            Assert.Contains("Parameter D1 Length PG_MECHANICAL type AHU 600=0.25", family);
            Assert.Contains("Parameter BBVIS YesNo PG_GEOMETRY type AHU 600=0 formula LOD200", family);
            // With BBVIS present, LOD visibility is also gated by not(BBVIS); compare the test
            // that removes BBVIS.
            Assert.Contains("Parameter LOD350_Visible YesNo PG_GEOMETRY type formula and(LOD350,not(BBVIS))", family);
            Assert.Contains("Parameter LOD300_350 YesNo PG_GEOMETRY type formula and(or(LOD300,LOD350),not(BBVIS))", family);
            Assert.Contains("Subcategory Detail LOD350", family);
            Assert.Contains("ReferencePlane 12 CS1 X at (1, 0.5, 0.4) normal (1, 0, 0)", family);
            Assert.Contains("Dimension 17 in Front between Bottom, Top label H", family);
            // The revolution's visibility is bound to the YesNo parameter CZON1.
            Assert.Contains(family, l => l.StartsWith("Revolution 24 solid subcategory Detail LOD350 ") && l.EndsWith("IS_VISIBLE_PARAM->CZON1"));
            Assert.Contains("Extrusion 32 void EXTRUSION_END_PARAM->HD", family);
            Assert.Contains("Join 20 29", family);
            Assert.Contains("Cut 29 by 32", family);
            Assert.Contains("ConnectorElement 39 duct SupplyAir Round on Extrusion 35 start face CONNECTOR_DIAMETER->D1", family);
            Assert.Contains("Dimension 44 in Front between Extrusion 38 side 1 face, Center Height, Extrusion 38 side 3 face EQ", family);
        }

        [Fact]
        public void NestedFamilyIsASharedPartWithoutConnectors()
        {
            // First is the nested family, which is saved before the main one.
            string[] nested = Build(new CProductFamily(400, "X")).First();

            Assert.Equal("Family Fan section category Metric Generic Model", nested[0]);
            Assert.Contains("Type Fan section", nested);
            Assert.Contains("Family 1 FAMILY_CONTENT_PART_TYPE=1 FAMILY_CONTENT_SHARING_TYPE_BY_DEFAULT=0", nested);
            Assert.Contains("Parameter FW Length PG_GEOMETRY type Fan section=0.4 formula FL * 0.8", nested);
            Assert.Contains("Parameter LOD300 YesNo PG_GEOMETRY type", nested);
            // A nested part carries no connectors even though the main family has them.
            Assert.DoesNotContain(nested, l => l.StartsWith("ConnectorElement"));
        }

        [Fact]
        public void SubModelWithoutFamilyNameIsLeftOut()
        {
            List<string[]> families = Build(new CProductFamily(400, "X"), model =>
            {
                // A copy of the first sub-model without its name is put in front of the others.
                JObject nameless = (JObject)model["subModels"][0].DeepClone();
                nameless.Remove("name");
                ((JArray)model["subModels"]).Insert(0, nameless);
            });

            // Only two families result, so the nameless sub-model produces none.
            Assert.Equal(new[] { "Family Fan section category Metric Generic Model", "Family Air handling unit category Metric Mechanical Equipment" }, families.Select(f => f[0]));
        }

        [Fact]
        public void LodFormulasWithoutBoundingBoxParameter()
        {
            // Removes the BBVIS parameter from the model before conversion.
            string[] family = Build(new CProductFamily(400, "X"), model => model["parameters"].First(p => (string)p["name"] == "BBVIS").Remove()).Last();

            Assert.Contains("Parameter LOD350_Visible YesNo PG_GEOMETRY type formula LOD350", family);
            Assert.Contains("Parameter LOD300 YesNo PG_GEOMETRY type", family);
            Assert.Contains("Parameter LOD300_350 YesNo PG_GEOMETRY type formula or(LOD300,LOD350)", family);
            Assert.Contains("Parameter LOD200 YesNo PG_VISIBILITY type", family);
        }

        [Fact]
        public void OnlyListedYesNoNamesGoToVisibility()
        {
            // MZON6 goes to visibility, while lowercase czon1 and null both fall to geometry.
            Assert.Equal(BuiltInParameterGroup.PG_VISIBILITY, CQmd2013ToRfa.changedYesNoParameterGroup("MZON6"));
            Assert.Equal(BuiltInParameterGroup.PG_GEOMETRY, CQmd2013ToRfa.changedYesNoParameterGroup("czon1"));
            Assert.Equal(BuiltInParameterGroup.PG_GEOMETRY, CQmd2013ToRfa.changedYesNoParameterGroup(null));
        }

        [Theory]
        [InlineData(301, "X", "ConnectorElement 39 pipe SupplyHydronic on Extrusion 35 start face CONNECTOR_DIAMETER->D1", 2)]
        [InlineData(309, "X", null, 0)]
        [InlineData(309, "F", "ConnectorElement 39 duct SupplyAir Round on Extrusion 35 start face CONNECTOR_DIAMETER->D1", 2)]
        public void ConnectorsFollowPartClassAndDeviceType(int partClassId, string deviceType, string firstConnector, int connectors)
        {
            // Part class 301 is built as a radiator family, and the other classes as plain product
            // families.
            CProductFamily productFamily = partClassId == 301 ? new CRadiatorFamily(partClassId, deviceType) : new CProductFamily(partClassId, deviceType);
            string[] family = Build(productFamily).Last();

            Assert.Equal(connectors, family.Count(l => l.StartsWith("ConnectorElement")));
            Assert.Equal(firstConnector, family.FirstOrDefault(l => l.StartsWith("ConnectorElement")));
            // Each duct connector adds two EQ dimension lines and radiator pipes add none, so 309
            // with F expects 4 and 309 with X expects 0.
            Assert.Equal(partClassId == 301 ? 0 : connectors * 2, family.Count(l => l.EndsWith(" EQ")));
        }

        [Fact]
        public void VisibilityIsNotBoundToAMissingOrNonYesNoParameter()
        {
            string[] family = Build(new CProductFamily(400, "X"), model =>
            {
                // L is an existing parameter, used in the W formula, which the test name treats as
                // not YesNo.
                model["solids"][1]["existence"] = "L";
                model["solids"][2]["existence"] = "MISSING";
            }).Last();

            Assert.DoesNotContain(family, l => l.Contains("IS_VISIBLE_PARAM"));
            // An existence name that matches no parameter still appears as a subcategory.
            Assert.Contains("Subcategory MISSING", family);
        }
    }
}
