using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Adds the dimensions and constraints of a family: the model's dimensions between reference
    /// planes, labelled with their parameters, and the locks of the connector holders.
    /// </summary>
    unsafe class CQmdToRfaConstrainsManager
    {
        Autodesk.Revit.DB.Document                          m_familyDoc;
        CRfaView                                            m_rfaViews;
        CRfaRefrencePlane                                   m_rfaRefPlanes;
        int                                                 m_rotating_CsId;
        public bool                                         isSubModel;

        public CQmdToRfaConstrainsManager(Autodesk.Revit.DB.Document familyDoc, CRfaView rfaViews, CRfaRefrencePlane rfaRefPlanes, int rotating_CsId)
        {
            m_familyDoc     = familyDoc;
            m_rfaViews      = rfaViews;
            m_rfaRefPlanes  = rfaRefPlanes;
            m_rotating_CsId = rotating_CsId;
        }

        public bool addDimToRefPlanes(CQmodelRfa* rfa)
        {
            QmdModel qmdModel = Module1.mdl(rfa);
            foreach (QmdDimension qmdDim in qmdModel.dimensions)
            {
                ReferencePlane first    = m_rfaRefPlanes.refPlane(qmdModel, qmdDim.planes[0]);
                ReferencePlane second   = m_rfaRefPlanes.refPlane(qmdModel, qmdDim.planes[1]);
                ReferenceArray references = new ReferenceArray();
                references.Append(first.GetReference());
                references.Append(second.GetReference());

                Dimension dim = addDimension(references, first.BubbleEnd, second.BubbleEnd, first.Normal);
                if (!string.IsNullOrEmpty(qmdDim.parameter))
                {
                    dim.FamilyLabel = m_familyDoc.FamilyManager.get_Parameter(qmdDim.parameter);
                }
            }
            return true;
        }

        /// <summary>
        /// Centres each connector holder on its lock planes: an equality dimension from the
        /// holder's side faces to each lock plane that they are parallel to.
        /// </summary>
        public bool addConstrainsToConectorHolders(CQmodelRfa* rfa, List<CRfaElement> holders)
        {
            QmdModel qmdModel = Module1.mdl(rfa);
            foreach (CRfaElement holder in holders)
            {
                List<PlanarFace> faces = CQmdToRfaConnectorManager.holderFaces(m_familyDoc, holder);
                foreach (int lockPlnId in holder.conctLockDsgnPlnIds)
                {
                    ReferencePlane lockPlane = m_rfaRefPlanes.refPlane(qmdModel, lockPlnId);
                    List<PlanarFace> sides = faces.Where(f => Math.Abs(f.FaceNormal.DotProduct(lockPlane.Normal)) > 0.999).ToList();
                    if (sides.Count == 2)
                    {
                        ReferenceArray references = new ReferenceArray();
                        references.Append(sides[0].Reference);
                        references.Append(lockPlane.GetReference());
                        references.Append(sides[1].Reference);
                        addDimension(references, sides[0].Origin, sides[1].Origin, lockPlane.Normal).AreSegmentsEqual = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A dimension whose line runs along the normal from one point to the plane of the other.
        /// </summary>
        Dimension addDimension(ReferenceArray references, XYZ from, XYZ to, XYZ normal)
        {
            Line line = Line.CreateBound(from, from + normal * (to - from).DotProduct(normal));
            return m_familyDoc.FamilyCreate.NewDimension(m_rfaViews.viewFor(normal), line, references);
        }
    }
}
