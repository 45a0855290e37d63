/*
 * Converts a model reached through native pointers into a Revit family document, one family type
 * per createOneRfa call. The call sets the family type, then adds parameters, reference planes,
 * dimensions, solids, joins and cuts, connectors and formulas, each stage in its own committed
 * transaction in that fixed order, so that, for example, dimensions are added only after the
 * reference planes they measure are committed. The family document, views, family creator,
 * reference-plane wrapper and constraint manager are instance fields that each call rebuilds.
 * m_qmdRfaConnMgr, m_rotating_CsId, m_projectDoc and m_currentFamily must already be set. Static
 * members hold settings, names and a material set shared by every instance.
 */
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Windows.Forms;
using Welvidor.RevitCommonUtils;
using Autodesk.Revit.Creation;
using MagiQpdSrv;
using System.Resources;
using System.Runtime.InteropServices;

namespace Welvidor.RevitCommonUtils
{
    partial class CQmd2013ToRfa : IDisposable
    {
        private Autodesk.Revit.ApplicationServices.Application m_revit;
        private Autodesk.Revit.DB.Document m_familyDoc;
        private Autodesk.Revit.DB.Document m_projectDoc;
        private FamilyItemFactory                           m_familyCreator;
        private Family                                      m_familyInProj;
        private Family                                      m_currentFamily;
        private ReferencePlane                              m_CL_refPlane;
        /// <summary>
        /// Passed to the family creator by createOneRfa, which reads it but never sets it.
        /// </summary>
        private int m_rotating_CsId;
        /// <summary>
        /// Filled by addConnectorHolders for main models, then handed to addConnectors and
        /// addConstrainsToConectorHolders in the following transaction.
        /// </summary>
        private List<CRfaElement>                           m_connectorHolders;
        private string                                      m_familyTypeName;

        /// <summary>
        /// Raw native pointers, so any code touching them must run in an unsafe context.
        /// </summary>
        unsafe private CQmodel*                m_qm;
        unsafe private CQmodelRfa*             m_qmr;
        unsafe private CGmModel*               m_gm;
        private CProductFamily m_productFamily;

        /// <summary>
        /// createOneRfa re-creates these helpers for each family document, except the connector
        /// manager, which it only uses.
        /// </summary>
        CQmdToRfaFamilyCreater                              m_qmdRfaCreater;
        CQmdToRfaConstrainsManager                          m_qmdRfaConstMgr;
        CQmdToRfaConnectorManager                           m_qmdRfaConnMgr;
        CRfaRefrencePlane                                   m_rfaRefrencePlances;
        CRfaView                                            m_rfaViews;

        List<FamilyParameter>                               m_dblTypeParams;
        List<double>                                        m_dblTypeParams_Values;

        /// <summary>
        /// Public static, so a value set here applies to every converter instance at once.
        /// </summary>
        public static int variablePurgingDisabled = -1;
        public static int overrideRevitAutoDim = -1;

        Dictionary<int, string>                             m_submodelIdToNestedFamilyName;

        private string m_templateFolder;
        private string m_nestedTemplateName;
        private string m_radialArrayTemplateName;

        /// <summary>
        /// The maps below are keyed by integer submodel or submodel reference ids, so each id holds
        /// at most one entry per map.
        /// </summary>
        Dictionary<int, ElementId>                          m_submodelReferenceIdToNestedFamilyInstanceId;
        Dictionary<int, XYZ>                                m_submodelReferenceIdToNestedFamilyInstanceReferenceDirection;
        Dictionary<int, Dictionary<string, double>>         m_submodelIdToNestedFamilyInstanceParameterNameToValue;

        Dictionary<int, List<string>>                       m_submodelReferenceIdToNestedFamilyParameterNames;

        Dictionary<int, Dictionary<string, string>> m_submodelReferenceIdToNestedFamilyParameterNameToHostFamilyParameterName;

        Dictionary<int, Dictionary<string, double>> m_submodelReferenceIdToNestedFamilyParameterNameToConstantValue;

        Dictionary<int, string> m_submodelReferenceIdToNestedFamilyUniqueId;

        Dictionary<int, List<System.Tuple<string, string>>> m_submodelReferenceIdToMaterialColorParameterNameMappings;

        /// <summary>
        /// Static and created once, so material sets stay shared across all conversions in the
        /// process until removed.
        /// </summary>
        public static Dictionary<string, CQmdRfaMaterialSet>            mainAndSubModelsMaterialSet = new Dictionary<string, CQmdRfaMaterialSet>();

        public static string modelLineSubCategoryName = "MCSubModelLineAxes";

        static string                                       m_ModelLinesVisibleParameterName = "ModelLinesVisible";

        /// <summary>
        /// Picks the group by exact, case-sensitive match against seven fixed names: a match goes
        /// to the visibility group, and anything else, null included, goes to geometry; for example
        /// "MZON3" gives PG_VISIBILITY but "mzon3" gives PG_GEOMETRY.
        /// </summary>
        static public BuiltInParameterGroup changedYesNoParameterGroup(string qmdParamName)
        {
            string[] yesNoParamNames = new string[]{   "CZON1",
                                                        "MZON1",
                                                        "MZON2",
                                                        "MZON3",
                                                        "MZON4",
                                                        "MZON5",
                                                        "MZON6"};
            bool isYesNoParameter = false;
            foreach (string paramName in yesNoParamNames)
            {
                if (qmdParamName == paramName)
                {
                    isYesNoParameter = true;
                    break;
                }
            }

            BuiltInParameterGroup pGroup;
            if (isYesNoParameter)
            {
                pGroup = BuiltInParameterGroup.PG_VISIBILITY;
            }
            else
            {
                pGroup = BuiltInParameterGroup.PG_GEOMETRY;
            }

            return pGroup;
        }

        /// <summary>
        /// Builds one family type in familyDoc from rfa and returns true, or false when a
        /// sub-model's nested type cannot be set. isSubModel turns off the connector work and turns
        /// on the part-type settings, while isFirstType and isLastType only decide whether formulas
        /// are written. Each stage commits before the next starts, so an exception rolls back only
        /// the open stage and leaves the earlier ones in the document.
        /// </summary>
        unsafe bool createOneRfa(CQmodelRfa* rfa, ref Autodesk.Revit.DB.Document familyDoc, bool isSubModel, CProductFamily productFamily, bool isFirstType, bool isLastType)
        {
            // Views and the family creator are rebuilt so they work on the document passed in, not
            // on one from an earlier call.
            m_familyDoc = familyDoc;
            m_rfaViews = new CRfaView(m_familyDoc);
            m_qmdRfaCreater = new CQmdToRfaFamilyCreater(m_familyDoc, m_rfaViews, m_rotating_CsId, productFamily);

            using ( Transaction transaction1 = new Transaction(m_familyDoc, "trans1") )
            {
                transaction1.Start();
                // Main and nested types take different setup paths, and only the nested path's
                // result is checked.
                if (isSubModel)
                {
                    if (setNestedFamilyType() == false)
                    {
                        return false;    
                    }
                }
                else
                {
                    setMainFamilyType();   
                }
                transaction1.Commit();

                using ( Transaction transaction11 = new Transaction(m_familyDoc, "trans11") )
                {
                    transaction11.Start();
                    List<string> conMotifParameterNames = new List<string>();
                    List<string> connectorHoderTypeParameterNames = new List<string>();

                    // Connector parameter names are gathered only for main models; sub-models pass
                    // two empty lists on.
                    if (isSubModel == false)
                    {
                        m_qmdRfaConnMgr.getConnectorParameterNames(rfa, ref conMotifParameterNames, ref connectorHoderTypeParameterNames);
                    }

                    addParameterValuesFromQmdRfa(rfa, conMotifParameterNames, connectorHoderTypeParameterNames);

                    // When iJis is 2 the LOD parameters are added, and the transaction is
                    // committed and restarted so the main-model subcategory calls run with no
                    // transaction of this method open.
                    if ((Int32)rfa->iJis == 2)
                    {
                        addLODParameters(m_familyDoc, isSubModel);
                        transaction11.Commit();

                        if (!isSubModel)
                        {
                            // Create subcategories for the LOD values that can be set via the display drawing option mapping
                            subCategoryByName(m_familyDoc, LODSubCatName(LODLevel.LOD300));
                            subCategoryByName(m_familyDoc, LODSubCatName(LODLevel.LOD350));
                        }

                        transaction11.Start();
                    }

                    // Commits the parameter work, or an empty transaction when the LOD branch
                    // restarted it.
                    transaction11.Commit();

                    using ( Transaction transaction11_1 = new Transaction(m_familyDoc, "trans11") )
                    {
                         transaction11_1.Start();
                         // Planes read from the model go in first, and the coordinate-system
                         // planes follow in their own transaction.
                         m_qmdRfaCreater.addRefPlanesFromQmdRfa( rfa );
                         transaction11_1.Commit();

                         using ( Transaction transaction12_1 = new Transaction(m_familyDoc, "trans11") )
                         {
                             transaction12_1.Start();
                             addRefPlanesForCS(rfa);
                             transaction12_1.Commit();

                             // Built only after both plane passes have committed, so the
                             // reference-plane wrapper is made from a document that already holds
                             // those planes.
                             m_rfaRefrencePlances = new CRfaRefrencePlane(m_familyDoc);
                             m_qmdRfaConstMgr = new CQmdToRfaConstrainsManager(m_familyDoc, m_rfaViews, m_rfaRefrencePlances, 0);
                             // With iJis 2, a positive Module1.isx result marks the constraint
                             // manager as a sub-model, the same rule CRfaSolid uses. Otherwise it
                             // is not a sub-model, whatever isSubModel says.
                             if((Int32)rfa->iJis == 2)
                             {
                                 int subModelCount = (Int32)Module1.isx( rfa );
                                 m_qmdRfaConstMgr.isSubModel = subModelCount > 0;
                             }
                             else
                             {
                                 m_qmdRfaConstMgr.isSubModel = false;
                             }

                             using (Transaction transaction12 = new Transaction(m_familyDoc, "trans12"))
                             {
                                 transaction12.Start();
                                 m_qmdRfaConstMgr.addDimToRefPlanes(rfa);
                                 transaction12.Commit();

                                 // Runs between transactions, with no transaction of this method
                                 // open.
                                 m_qmdRfaCreater.createSolids(rfa);

                                 using (Transaction transaction14 = new Transaction(m_familyDoc, "trans14"))
                                 {
                                     transaction14.Start();
                                     // Joins and cuts need the solids, so this step comes after
                                     // createSolids.
                                     joinAndCutSolids(rfa);
                                     transaction14.Commit();

                                     if (isSubModel == false)
                                     {
                                         using (Transaction transaction15 = new Transaction(m_familyDoc, "trans15"))
                                         {
                                             transaction15.Start();
                                             // Holders are added for any part class other than
                                             // 301, 302 and 309, and for any class when deviceType
                                             // is "F"; classes 301 and 302 otherwise go to the
                                             // radiator handler. For example, class 309 with
                                             // deviceType "F" gets holders, while 309 with any
                                             // other device type takes neither branch.
                                             if ((productFamily.partClassId != 301 && productFamily.partClassId != 302 && productFamily.partClassId != 309) || (productFamily.deviceType == "F"))
                                             {
                                                 m_connectorHolders = m_qmdRfaConnMgr.addConnectorHolders(m_familyDoc, rfa);
                                             }
                                             else if (productFamily.partClassId == 301 || productFamily.partClassId == 302)
                                             {
                                                 CRadiatorFamily rFamily = (CRadiatorFamily)productFamily;
                                                 m_qmdRfaConnMgr.handleRadiatorConnectors(m_familyDoc, rfa, productFamily, m_projectDoc, m_currentFamily);
                                             }
                                             transaction15.Commit();
                                         }
                                     }

                                     if (isSubModel == false)
                                     {
                                         using (Transaction transaction16 = new Transaction(m_familyDoc, "trans16"))
                                         {
                                             transaction16.Start();
                                             // Classes 301 and 302 skip generic connectors and
                                             // their constraints, having gone through the radiator
                                             // handler. Every other class, 309 included, takes
                                             // this branch.
                                             if (productFamily.partClassId != 301 && productFamily.partClassId != 302)
                                             {
                                                 m_qmdRfaConnMgr.addConnectors(m_familyDoc, rfa, m_connectorHolders, productFamily);
                                                 m_qmdRfaConstMgr.addConstrainsToConectorHolders(rfa, m_connectorHolders);
                                             }
                                             transaction16.Commit();
                                         }
                                     }

                                     if (isSubModel == true)
                                     {
                                         using (Transaction transaction17 = new Transaction(m_familyDoc, "trans17"))
                                         {
                                             transaction17.Start();
                                             // For sub-models only, the owner family's part-type
                                             // parameter is set to 1 and its sharing-by-default
                                             // parameter to 0.
                                             var ownerFamily = m_familyDoc.OwnerFamily;
                                             var partTypeRFAParameter = ownerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                                             partTypeRFAParameter.Set(1);
                                             var shareTypeRFAParameter = ownerFamily.get_Parameter(BuiltInParameter.FAMILY_CONTENT_SHARING_TYPE_BY_DEFAULT);
                                             shareTypeRFAParameter.Set(0);
                                             transaction17.Commit();
                                         }
                                     }

                                     // Every sub-model gets formulas, but a main model gets them
                                     // only when one call is both first and last type. With three
                                     // types the calls pass (true,false), (false,false) and
                                     // (false,true), so none of them writes formulas.
                                     if (isSubModel || (isFirstType && isLastType))
                                     {
                                         using (Transaction transaction18 = new Transaction(m_familyDoc, "trans18"))
                                         {
                                             transaction18.Start();
                                             addParameterFormulasFromQmdRfa(rfa);
                                             transaction18.Commit();
                                         }
                                     }

                                 }
                             }
                         }
                    }
               }
          }


          // Reached only when every stage ran; the only early false comes from the nested-type
          // setup.
          return true;
        }

        /// <summary>
        /// Adds the yes/no LOD parameters and, for main models, the formulas that tie them to BBVIS
        /// and the shared LOD parameters. Parameters that already exist are left as they are,
        /// formulas included, so a second run on one document adds nothing. Sub-models get the same
        /// parameters with no formulas. A transaction must be open, and the result is always true.
        /// </summary>
        static bool addLODParameters(Autodesk.Revit.DB.Document familyDocument, bool isSubModel)
        {
            string paramNameLod300      = LODParamName(LODLevel.LOD300);
            string paramNameLod350      = LODParamName(LODLevel.LOD350);
            string paramNameCombinedLod = LODParamNameAlias(LODLevel.LOD350);
            string paramNameLod300Or350 = LODParamName(LODLevel.LOD300_350);
            string paramNameBBVis       = "BBVIS";

            // Only main models receive the EnableLOD350 and EnableLOD200 shared parameters; the
            // manager is disposed as soon as they are added.
            if (!isSubModel)
            {
                List<CSharedParamId> eparams       = new List<CSharedParamId>();
                eparams.Add(CSharedParamId.EnableLOD350);
                eparams.Add(CSharedParamId.EnableLOD200);

                using (CParameterManager pm = new CParameterManager(familyDocument))
                {
                    pm.addSharedFamilyParameters(eparams, BuiltInCategory.INVALID, 0);
                }
            }

            // For new families need formulas and param to drive model graphic visibility
            FamilyParameter fparam  = familyDocument.FamilyManager.get_Parameter(paramNameBBVis);

            if (!isSubModel)
            {
                // The shared LOD200 parameter is looked up by the GUID of its definition, so a
                // missing definition leaves it null and skips the BBVIS link below.
                CSharedParamDef paramDef = CParamDefs.instance(familyDocument.Application).definition(CSharedParamId.EnableLOD200);
                FamilyParameter lod200SharedParamValue = null;
                if (paramDef != null)
                {
                    Guid paramDefGUID = paramDef.guid;
                    lod200SharedParamValue = familyDocument.FamilyManager.get_Parameter(paramDefGUID);
                }

                // If there are new families with new BBVis parameter then we want the LOD200 param to be defaulted to False to match the BBVIS param
                if (fparam != null && lod200SharedParamValue != null)
                {
                    familyDocument.FamilyManager.Set(lod200SharedParamValue,  0);
                    familyDocument.FamilyManager.SetFormula(fparam, lod200SharedParamValue.Definition.Name);
                }
            }

            // For main models the LOD350 parameter is set to 0 (no) before the combined formula
            // refers to it.
            if (!isSubModel)
            {
                FamilyParameter familyParamLod350  = familyDocument.FamilyManager.get_Parameter(paramNameLod350);
                familyDocument.FamilyManager.Set(familyParamLod350, 0);
            }

            FamilyParameter familyParam = familyDocument.FamilyManager.get_Parameter(paramNameCombinedLod);

            // Created only if absent. For a main model with BBVIS the formula is and(LOD350,
            // not(BBVIS)), using the names from LODParamName: LOD350 yes with BBVIS no gives yes,
            // and BBVIS yes gives no. Without BBVIS it simply mirrors LOD350.
            if(familyParam == null)
            {
                familyParam = familyDocument.FamilyManager.AddParameter(paramNameCombinedLod, BuiltInParameterGroup.PG_GEOMETRY, ParameterType.YesNo, false);
                if (!isSubModel)
                {
                    string parameterEquation;
                    if (fparam != null)
                    {
                        parameterEquation = "and(" + paramNameLod350 + ","
                                                   + "not(" + paramNameBBVis + "))";
                    }
                    else
                    {
                            parameterEquation = paramNameLod350;
                    }
                    familyDocument.FamilyManager.SetFormula(familyParam, parameterEquation);
                }
            }

            FamilyParameter familyParamLod300 = familyDocument.FamilyManager.get_Parameter(paramNameLod300);
            // Unlike the other two, the LOD300 parameter gets a formula only when BBVIS exists;
            // without BBVIS it keeps its false default and stays editable.
            if (familyParamLod300 == null)
            {
                familyParamLod300 = familyDocument.FamilyManager.AddParameter(paramNameLod300, BuiltInParameterGroup.PG_GEOMETRY, ParameterType.YesNo, false);
                if (!isSubModel)
                {
                    string parameterEquation;
                    if (fparam != null)
                    {
                            parameterEquation = "not(" + paramNameBBVis + ")";
                        familyDocument.FamilyManager.SetFormula(familyParamLod300, parameterEquation);
                    }
                }
            }

            FamilyParameter familyParamLod300Or350  = familyDocument.FamilyManager.get_Parameter(paramNameLod300Or350);
            // Yes when LOD300 or LOD350 is on and, when BBVIS exists, only while BBVIS is off. For
            // example, LOD300 yes, LOD350 no and BBVIS no gives yes.
            if (familyParamLod300Or350 == null)
            {
                familyParamLod300Or350 = familyDocument.FamilyManager.AddParameter(paramNameLod300Or350, BuiltInParameterGroup.PG_GEOMETRY, ParameterType.YesNo, false);
                if (!isSubModel)
                {
                    string parameterEquation;
                    if (fparam != null)
                    {
                            parameterEquation = "and(or(" + paramNameLod300 + "," + paramNameLod350 + ")"
                                            + ","
                                            + "not(" + paramNameBBVis + "))";
                    }
                    else
                    {
                        parameterEquation = "or(" + paramNameLod300 + "," + paramNameLod350 + ")";
                        }

                    familyDocument.FamilyManager.SetFormula(familyParamLod300Or350, parameterEquation);
                }
            }

            return true;
        }

        /// <summary>
        /// Resources are released only on an explicit Dispose; a call with disposing false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalisation is suppressed because the resources were already released above.
            GC.SuppressFinalize(this);
        }
    }
}
