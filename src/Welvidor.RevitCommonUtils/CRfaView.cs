using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The family's views that reference planes and dimensions are drawn in.
    /// </summary>
    class CRfaView
    {
        List<View> m_views;

        public CRfaView(Autodesk.Revit.DB.Document familyDoc)
        {
            m_views = new FilteredElementCollector(familyDoc).OfClass(typeof(View)).Cast<View>().ToList();
        }

        /// <summary>
        /// A view that looks across the given direction, so that a plane with this normal is seen
        /// edge-on in it; the first view when none does.
        /// </summary>
        public View viewFor(XYZ direction)
        {
            return m_views.FirstOrDefault(v => Math.Abs(v.ViewDirection.DotProduct(direction)) < 1e-9) ?? m_views[0];
        }
    }

    /// <summary>
    /// The family's reference planes, found by the id of the model's design plane they were made
    /// from (they carry its name).
    /// </summary>
    class CRfaRefrencePlane
    {
        Dictionary<string, ReferencePlane> m_refPlanes;

        public CRfaRefrencePlane(Autodesk.Revit.DB.Document familyDoc)
        {
            m_refPlanes = new FilteredElementCollector(familyDoc).OfClass(typeof(ReferencePlane)).Cast<ReferencePlane>().ToDictionary(p => p.Name);
        }

        public ReferencePlane refPlane(QmdModel qmdModel, int qmdPlaneId)
        {
            return m_refPlanes[qmdModel.planes.First(p => p.id == qmdPlaneId).name];
        }
    }
}
