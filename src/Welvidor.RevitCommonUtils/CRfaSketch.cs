/*
 * Data holders that carry sketches, sweep paths and per-primitive records between conversion
 * stages, pairing Revit objects with model ids and the curve lists they were built from.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Wraps a Revit Sketch with its source curve lists, loop type and model sketch-plane id.
    /// origin and normal are read from the sketch's plane on each access, so they follow any later
    /// change to that plane.
    /// </summary>
    class CRfaSketch
    {
        Sketch          m_sketch;
        List<List<CRfaCurve>> m_curveLstList;
        CurveLoopType
            m_curveLoopType;
        bool m_isRotatable;
        /// <summary>
        /// Public, so unlike the other fields it can be changed after construction, and qmdSktPlnId
        /// then returns the new value.
        /// </summary>
        public int m_qmdSktPlnId;
        public CRfaSketch( Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType, bool isRotatable, int qmdSktPlnId)
        {
            m_sketch        = sketch;
            m_curveLoopType = curveLoopType;
            m_curveLstList  = curveLstList;
            m_isRotatable   = isRotatable;
            m_qmdSktPlnId   = qmdSktPlnId;
        }
        /// <summary>
        /// Same as the other constructor, with the sketch marked not rotatable.
        /// </summary>
        public CRfaSketch(Sketch sketch, List<List<CRfaCurve>> curveLstList, CurveLoopType curveLoopType, int qmdSktPlnId)
        {
            m_sketch        = sketch;
            m_curveLoopType = curveLoopType;
            m_curveLstList  = curveLstList;
            m_isRotatable   = false;
            m_qmdSktPlnId   = qmdSktPlnId;
        }
        public CurveArrArray profile
        {
            get{ return m_sketch.Profile; }
        }
        public XYZ origin
        {
        	get { return m_sketch.SketchPlane.GetPlane().Origin; }
        }
        public XYZ normal
        {
        	get { return m_sketch.SketchPlane.GetPlane().Normal; }
        }
        public CurveLoopType curveLoopType
        {
            get{ return m_curveLoopType; }
        }
        public Sketch rfaSketch
        {
            get { return m_sketch; }
        }
        public List<List<CRfaCurve>> curveLstList
        {
            get { return m_curveLstList; }
        }
        public bool isRotatable
        {
            get { return m_isRotatable; }
        }
        public int qmdSktPlnId
        {
            get { return m_qmdSktPlnId; }
        }

    }

    class CRfaSweepPath
    {
        public CurveArray               curveArr;
        public int                      qmdCurveLoopId;
        public int                      qmdSktPlnId;
        public XYZ                      origin;
        public XYZ                      normal;
        public ElementId                ownerSoildId;
        public List<List<CRfaProfilePoint>> m_rfaProfilePoints;
        public List<List<CRfaCurve>>     m_curveLstList;

        /// <summary>
        /// Creates empty collections so callers can add curves and points at once. origin, normal
        /// and ownerSoildId start as null, and the two ids start at 0.
        /// </summary>
        public CRfaSweepPath()
        {
            curveArr            = new CurveArray();
            m_curveLstList      = new List<List<CRfaCurve>>();
            m_rfaProfilePoints  = new List<List<CRfaProfilePoint>>();
        }
    }

    /// <summary>
    /// Per-primitive record: qmdPrimtiveId starts as -1 and rfaElementId as null until they are
    /// filled in.
    /// </summary>
    class CRfaElement
    {
        public ElementId    rfaElementId    = null;
        public int          qmdPrimtiveId   = -1;
        public XYZ          pos;
        public int          conctHostDsgnPlnId;
        public int          conctLockDsgnPlnId;
        public List<int>    conctLockDsgnPlnIds;
        public string       conctDParam;
        public string       conctWParam;
        public string       conctHParam;
        public CRfaProfile  rfaProfile;
        public CRfaProfile  rfaBlendTopProfile;
        public CRfaSweepPath sweepPath;
        public SweepProfile sweepProfile;

        public CRfaElement()
        {
            // Only the lock-plane id list is created here; position, profiles, sweep data and the
            // string fields stay null.
            conctLockDsgnPlnIds = new List<int>();
        }
    }

}
