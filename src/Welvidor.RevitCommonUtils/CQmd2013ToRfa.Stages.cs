using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The levels of detail that a family shows.
    /// </summary>
    enum LODLevel
    {
        LOD300,
        LOD350,
        LOD300_350
    }

    /// <summary>
    /// Turns a product model into Revit families: the family of the main model and a nested family
    /// for each sub-model.
    /// </summary>
    public partial class CQmd2013ToRfa
    {
        public CQmd2013ToRfa(Autodesk.Revit.ApplicationServices.Application revit, Autodesk.Revit.DB.Document projectDoc, string templateFolder)
        {
            m_revit                         = revit;
            m_projectDoc                    = projectDoc;
            m_templateFolder                = templateFolder;
            m_nestedTemplateName            = "Metric Generic Model.rft";
            m_qmdRfaConnMgr                 = new CQmdToRfaConnectorManager();
            m_connectorHolders              = new List<CRfaElement>();
            m_dblTypeParams                 = new List<FamilyParameter>();
            m_dblTypeParams_Values          = new List<double>();
            m_submodelIdToNestedFamilyName  = new Dictionary<int, string>();
        }

        /// <summary>
        /// Builds and saves, in the output folder, the nested family of each sub-model (a sub-model
        /// without a family name is left out) and the family of the main model, with one type, from
        /// the given template. Returns the saved files.
        /// </summary>
        unsafe public List<string> createFamilies(CQmodel* qm, string familyTemplateName, CProductFamily productFamily, string outputFolder)
        {
            List<string> savedFiles = new List<string>();
            m_qm            = qm;
            m_productFamily = productFamily;
            CQmodelRfa* mainModel = Module1.rfa(qm, 0);

            int subModelCount = (Int32)Module1.isx(mainModel);
            for (int subModelId = 1; subModelId <= subModelCount; subModelId++)
            {
                m_qmr = Module1.rfa(qm, subModelId);
                Autodesk.Revit.DB.Document nestedDoc = m_revit.NewFamilyDocument(Path.Combine(m_templateFolder, m_nestedTemplateName));
                if (createOneRfa(m_qmr, ref nestedDoc, true, productFamily, true, true))
                {
                    m_submodelIdToNestedFamilyName[subModelId] = Module1.mdl(m_qmr).name;
                    savedFiles.Add(saveFamily(nestedDoc, outputFolder, Module1.mdl(m_qmr).name));
                }
                nestedDoc.Close(false);
            }

            m_qmr               = mainModel;
            m_familyTypeName    = Module1.mdl(mainModel).typeName;
            Autodesk.Revit.DB.Document familyDoc = m_revit.NewFamilyDocument(Path.Combine(m_templateFolder, familyTemplateName));
            m_familyCreator     = familyDoc.FamilyCreate;
            createOneRfa(mainModel, ref familyDoc, false, productFamily, true, true);
            savedFiles.Add(saveFamily(familyDoc, outputFolder, Module1.mdl(mainModel).name));
            familyDoc.Close(false);
            return savedFiles;
        }

        static string saveFamily(Autodesk.Revit.DB.Document familyDoc, string outputFolder, string familyName)
        {
            string fileName = Path.Combine(outputFolder, familyName + ".rfa");
            familyDoc.SaveAs(fileName);
            return fileName;
        }

        public void releaseResources()
        {
            m_connectorHolders.Clear();
            m_dblTypeParams.Clear();
            m_dblTypeParams_Values.Clear();
            m_submodelIdToNestedFamilyName.Clear();
            m_familyDoc             = null;
            m_familyCreator         = null;
            m_qmdRfaCreater         = null;
            m_qmdRfaConstMgr        = null;
            m_rfaRefrencePlances    = null;
            m_rfaViews              = null;
        }

        bool setMainFamilyType()
        {
            m_familyDoc.FamilyManager.NewType(m_familyTypeName);
            return true;
        }

        /// <summary>
        /// The nested family's type is named after the sub-model's family; without one the
        /// sub-model cannot be nested.
        /// </summary>
        unsafe bool setNestedFamilyType()
        {
            string familyName = Module1.mdl(m_qmr).name;
            if (string.IsNullOrEmpty(familyName))
            {
                return false;
            }
            m_familyDoc.FamilyManager.NewType(familyName);
            return true;
        }

        /// <summary>
        /// Adds each model parameter that the family lacks and sets its value in the current type.
        /// The parameters that the connectors use are grouped as mechanical.
        /// </summary>
        unsafe void addParameterValuesFromQmdRfa(CQmodelRfa* rfa, List<string> conMotifParameterNames, List<string> connectorHoderTypeParameterNames)
        {
            FamilyManager familyManager = m_familyDoc.FamilyManager;
            foreach (QmdParameter qmdParam in Module1.mdl(rfa).parameters)
            {
                ParameterType           paramType   = (ParameterType)Enum.Parse(typeof(ParameterType), qmdParam.type, true);
                BuiltInParameterGroup   paramGroup  = changedYesNoParameterGroup(qmdParam.name);
                if (conMotifParameterNames.Contains(qmdParam.name) || connectorHoderTypeParameterNames.Contains(qmdParam.name))
                {
                    paramGroup = BuiltInParameterGroup.PG_MECHANICAL;
                }

                FamilyParameter familyParam = familyManager.get_Parameter(qmdParam.name) ?? familyManager.AddParameter(qmdParam.name, paramGroup, paramType, false);
                if (paramType == ParameterType.YesNo)
                {
                    familyManager.Set(familyParam, (int)qmdParam.value);
                }
                else
                {
                    familyManager.Set(familyParam, qmdParam.value);
                    m_dblTypeParams.Add(familyParam);
                    m_dblTypeParams_Values.Add(qmdParam.value);
                }
            }
        }

        unsafe void addParameterFormulasFromQmdRfa(CQmodelRfa* rfa)
        {
            foreach (QmdParameter qmdParam in Module1.mdl(rfa).parameters.Where(p => !string.IsNullOrEmpty(p.formula)))
            {
                m_familyDoc.FamilyManager.SetFormula(m_familyDoc.FamilyManager.get_Parameter(qmdParam.name), qmdParam.formula);
            }
        }

        /// <summary>
        /// Three reference planes through the origin of each model coordinate system, one normal
        /// to each of its axes, named after the system and the axis.
        /// </summary>
        unsafe void addRefPlanesForCS(CQmodelRfa* rfa)
        {
            foreach (QmdCoordinateSystem cs in Module1.mdl(rfa).coordinateSystems)
            {
                XYZ origin  = CQmdToRfaProfile.xyz(cs.origin);
                XYZ xAxis   = CQmdToRfaProfile.xyz(cs.x).Normalize();
                XYZ yAxis   = CQmdToRfaProfile.xyz(cs.y).Normalize();
                m_qmdRfaCreater.addRefPlane("CS" + cs.id + " X", origin, xAxis);
                m_qmdRfaCreater.addRefPlane("CS" + cs.id + " Y", origin, yAxis);
                m_qmdRfaCreater.addRefPlane("CS" + cs.id + " Z", origin, xAxis.CrossProduct(yAxis));
            }
        }

        /// <summary>
        /// Joins the solids of each material to the first solid of that material, and cuts every
        /// void from every solid.
        /// </summary>
        unsafe void joinAndCutSolids(CQmodelRfa* rfa)
        {
            List<CRfaSolid> forms = m_qmdRfaCreater.solids.Where(s => !s.isVoid).ToList();
            foreach (IGrouping<int, CRfaSolid> material in forms.GroupBy(s => s.qmdMaterialId))
            {
                foreach (CRfaSolid solid in material.Skip(1))
                {
                    JoinGeometryUtils.JoinGeometry(m_familyDoc, material.First().solidElement, solid.solidElement);
                }
            }
            foreach (CRfaSolid voidSolid in m_qmdRfaCreater.solids.Where(s => s.isVoid))
            {
                foreach (CRfaSolid solid in forms)
                {
                    SolidSolidCutUtils.AddCutBetweenSolids(m_familyDoc, solid.solidElement, voidSolid.solidElement);
                }
            }
        }

        static internal string LODParamName(LODLevel level)
        {
            return level.ToString();
        }

        static internal string LODParamNameAlias(LODLevel level)
        {
            return level + "_Visible";
        }

        static internal string LODSubCatName(LODLevel level)
        {
            return "Detail " + level;
        }

        /// <summary>
        /// The subcategory of the family's category with this name, created when missing. It is
        /// called inside a stage's transaction and, for the LOD subcategories, outside any; then it
        /// opens its own.
        /// </summary>
        static internal Category subCategoryByName(Autodesk.Revit.DB.Document familyDoc, string name)
        {
            Category familyCategory = familyDoc.OwnerFamily.FamilyCategory;
            Category subCategory    = familyCategory.SubCategories.Cast<Category>().FirstOrDefault(c => c.Name == name);
            if (subCategory == null)
            {
                using (Transaction transaction = familyDoc.IsModifiable ? null : new Transaction(familyDoc, "subcategory"))
                {
                    transaction?.Start();
                    subCategory = familyDoc.Settings.Categories.NewSubcategory(familyCategory, name);
                    transaction?.Commit();
                }
            }
            return subCategory;
        }
    }
}
