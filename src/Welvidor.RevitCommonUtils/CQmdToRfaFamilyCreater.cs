using System.Collections.Generic;
using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Builds the reference planes and solids of a family from a product model.
    /// </summary>
    unsafe class CQmdToRfaFamilyCreater
    {
        Autodesk.Revit.DB.Document                          m_familyDoc;
        CRfaView                                            m_rfaViews;
        int                                                 m_rotating_CsId;
        CProductFamily                                      m_productFamily;
        List<CRfaSolid>                                     m_solids = new List<CRfaSolid>();

        public CQmdToRfaFamilyCreater(Autodesk.Revit.DB.Document familyDoc, CRfaView rfaViews, int rotating_CsId, CProductFamily productFamily)
        {
            m_familyDoc     = familyDoc;
            m_rfaViews      = rfaViews;
            m_rotating_CsId = rotating_CsId;
            m_productFamily = productFamily;
        }

        /// <summary>
        /// The solids made by createSolids, in model order.
        /// </summary>
        public List<CRfaSolid> solids
        {
            get { return m_solids; }
        }

        /// <summary>
        /// One reference plane for each design plane of the model, named after it.
        /// </summary>
        public bool addRefPlanesFromQmdRfa(CQmodelRfa* rfa)
        {
            foreach (QmdPlane plane in Module1.mdl(rfa).planes)
            {
                addRefPlane(plane.name, CQmdToRfaProfile.xyz(plane.origin), CQmdToRfaProfile.xyz(plane.normal));
            }
            return true;
        }

        public ReferencePlane addRefPlane(string name, XYZ origin, XYZ normal)
        {
            XYZ u, v;
            CQmdToRfaProfile.planeAxes(normal, out u, out v);
            ReferencePlane refPlane = m_familyDoc.FamilyCreate.NewReferencePlane(origin, origin + u, v, m_rfaViews.viewFor(normal));
            refPlane.Name = name;
            return refPlane;
        }

        /// <summary>
        /// Each model solid in a transaction of its own: the extrusion, revolution or sweep is
        /// created, put in its subcategory (voids have none), its visibility is bound to its
        /// existence parameter and its constraints are added.
        /// </summary>
        public bool createSolids(CQmodelRfa* rfa)
        {
            List<QmdSolid> qmdSolids = Module1.mdl(rfa).solids;
            for (int i = 0; i < qmdSolids.Count; i++)
            {
                using (Transaction transaction = new Transaction(m_familyDoc, "solid " + i))
                {
                    transaction.Start();
                    CQmrSolid* sd = Module1.isd(rfa, i);
                    CRfaSolid solid;
                    if (qmdSolids[i].kind == "revolution")
                    {
                        solid = new CRfaRevolution(m_familyDoc, rfa, sd, m_rotating_CsId);
                    }
                    else if (qmdSolids[i].kind == "sweep")
                    {
                        solid = new CRfaSweep(m_familyDoc, rfa, sd, m_rotating_CsId);
                    }
                    else
                    {
                        solid = new CRfaExtrusions(m_familyDoc, rfa, sd, m_rotating_CsId);
                    }
                    solid.qmdId     = i;
                    solid.isVoid    = qmdSolids[i].isVoid;

                    if (solid.create())
                    {
                        if (!solid.isVoid)
                        {
                            ((GenericForm)solid.solidElement).Subcategory = solid.subCategory;
                        }
                        solid.mappedVisibleParam();
                        solid.addConstrains();
                        m_solids.Add(solid);
                    }
                    transaction.Commit();
                }
            }
            return true;
        }
    }
}
