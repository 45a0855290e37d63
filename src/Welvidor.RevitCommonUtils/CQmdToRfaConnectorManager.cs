using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Makes the connectors of a family. Each model connector gets a holder, a thin plate on its
    /// host plane as large as the connection, and the connector is placed on the holder's face
    /// that points in the connector's direction.
    /// </summary>
    unsafe class CQmdToRfaConnectorManager
    {
        const double                                        m_holderThickness = 0.01;

        /// <summary>
        /// The size parameters of the connectors, and the parameters of the dimensions that place
        /// their holders (dimensions to a lock plane).
        /// </summary>
        public void getConnectorParameterNames(CQmodelRfa* rfa, ref List<string> conMotifParameterNames, ref List<string> connectorHoderTypeParameterNames)
        {
            QmdModel qmdModel = Module1.mdl(rfa);
            foreach (QmdConnector conn in qmdModel.connectors)
            {
                conMotifParameterNames.AddRange(new string[] { conn.diameter, conn.width, conn.height }.Where(n => !string.IsNullOrEmpty(n)));
                connectorHoderTypeParameterNames.AddRange(qmdModel.dimensions.Where(d => d.planes.Intersect(conn.lockPlanes).Any()).Select(d => d.parameter));
            }
        }

        public List<CRfaElement> addConnectorHolders(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* rfa)
        {
            QmdModel            qmdModel    = Module1.mdl(rfa);
            CQmdToRfaProfile    profiles    = new CQmdToRfaProfile(familyDoc, rfa);
            CRfaRefrencePlane   refPlanes   = new CRfaRefrencePlane(familyDoc);
            List<CRfaElement>   holders     = new List<CRfaElement>();
            for (int i = 0; i < qmdModel.connectors.Count; i++)
            {
                QmdConnector conn           = qmdModel.connectors[i];
                CRfaElement holder          = new CRfaElement();
                holder.qmdPrimtiveId        = i;
                holder.pos                  = CQmdToRfaProfile.xyz(conn.position);
                holder.conctHostDsgnPlnId   = conn.host;
                holder.conctLockDsgnPlnIds.AddRange(conn.lockPlanes);
                holder.conctLockDsgnPlnId   = conn.lockPlanes.FirstOrDefault();
                holder.conctDParam          = conn.diameter;
                holder.conctWParam          = conn.width;
                holder.conctHParam          = conn.height;

                XYZ u, v;
                CQmdToRfaProfile.planeAxes(refPlanes.refPlane(qmdModel, conn.host).Normal, out u, out v);
                XYZ halfWidth   = u * (CQmdToRfaProfile.paramValue(qmdModel, conn.diameter ?? conn.width) / 2);
                XYZ halfHeight  = v * (CQmdToRfaProfile.paramValue(qmdModel, conn.diameter ?? conn.height) / 2);
                XYZ[] corners   = { holder.pos - halfWidth - halfHeight, holder.pos + halfWidth - halfHeight, holder.pos + halfWidth + halfHeight, holder.pos - halfWidth + halfHeight };
                holder.rfaProfile = profiles.createProfile(corners.ToList(), conn.host, CurveLoopType.CLOSED);

                holder.rfaElementId = familyDoc.FamilyCreate.NewExtrusion(true, holder.rfaProfile.curveArrArray, holder.rfaProfile.sketchPlane, m_holderThickness).Id;
                holders.Add(holder);
            }
            return holders;
        }

        /// <summary>
        /// Radiators keep no holders in the converter: each connection gets a holder of its own
        /// and a hydronic pipe connector on it.
        /// </summary>
        public void handleRadiatorConnectors(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* rfa, CProductFamily productFamily, Autodesk.Revit.DB.Document projectDoc, Family familyInProject)
        {
            addConnectors(familyDoc, rfa, addConnectorHolders(familyDoc, rfa), productFamily);
        }

        /// <summary>
        /// A pipe connector for radiators (supply, or else return water), else a duct connector of
        /// the model's system, round when it has a diameter;
        /// its size is bound to the connector's size parameters.
        /// </summary>
        public void addConnectors(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* rfa, List<CRfaElement> holders, CProductFamily productFamily)
        {
            QmdModel qmdModel = Module1.mdl(rfa);
            foreach (CRfaElement holder in holders)
            {
                QmdConnector conn   = qmdModel.connectors[holder.qmdPrimtiveId];
                XYZ direction       = CQmdToRfaProfile.xyz(conn.direction).Normalize();
                PlanarFace face     = holderFaces(familyDoc, holder).First(f => f.FaceNormal.DotProduct(direction) > 0.999);

                ConnectorElement connector;
                if (productFamily is CRadiatorFamily)
                {
                    PipeSystemType system = conn.system.StartsWith("Supply") ? PipeSystemType.SupplyHydronic : PipeSystemType.ReturnHydronic;
                    connector = ConnectorElement.CreatePipeConnector(familyDoc, system, face.Reference);
                }
                else
                {
                    ConnectorProfileType shape = string.IsNullOrEmpty(holder.conctDParam) ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round;
                    connector = ConnectorElement.CreateDuctConnector(familyDoc, (DuctSystemType)Enum.Parse(typeof(DuctSystemType), conn.system), shape, face.Reference);
                }
                associate(familyDoc, connector, BuiltInParameter.CONNECTOR_DIAMETER, holder.conctDParam);
                associate(familyDoc, connector, BuiltInParameter.CONNECTOR_WIDTH, holder.conctWParam);
                associate(familyDoc, connector, BuiltInParameter.CONNECTOR_HEIGHT, holder.conctHParam);
            }
        }

        static public List<PlanarFace> holderFaces(Autodesk.Revit.DB.Document familyDoc, CRfaElement holder)
        {
            GeometryElement geometry = familyDoc.GetElement(holder.rfaElementId).get_Geometry(new Options());
            return geometry.OfType<Solid>().SelectMany(s => s.Faces.OfType<PlanarFace>()).ToList();
        }

        static void associate(Autodesk.Revit.DB.Document familyDoc, Element element, BuiltInParameter builtInParam, string familyParamName)
        {
            if (!string.IsNullOrEmpty(familyParamName))
            {
                familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(element.get_Parameter(builtInParam), familyDoc.FamilyManager.get_Parameter(familyParamName));
            }
        }
    }
}
