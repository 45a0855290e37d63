using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Whether a curve loop closes on itself (a profile) or stays open (a sweep path).
    /// </summary>
    enum CurveLoopType
    {
        CLOSED,
        OPEN
    }

    class CRfaProfilePoint
    {
        public XYZ pos;

        public CRfaProfilePoint(XYZ position)
        {
            pos = position;
        }
    }

    class CRfaCurve
    {
        public Curve curve;
    }

    class CRfaLine : CRfaCurve
    {
        public CRfaProfilePoint startPoint;
        public CRfaProfilePoint endPoint;

        public CRfaLine(CRfaProfilePoint start, CRfaProfilePoint end)
        {
            startPoint  = start;
            endPoint    = end;
            curve       = Line.CreateBound(start.pos, end.pos);
        }
    }

    /// <summary>
    /// The curves built from one model profile, both as Revit curves and as the points and lines
    /// they came from, with the sketch plane made from the model's design plane.
    /// </summary>
    class CRfaProfile
    {
        public CurveArray                       curveArr        = new CurveArray();
        public CurveArrArray                    curveArrArray   = new CurveArrArray();
        public List<List<CRfaCurve>>            m_curveLstList  = new List<List<CRfaCurve>>();
        public List<List<CRfaProfilePoint>>     m_rfaProfilePoints = new List<List<CRfaProfilePoint>>();
        public SketchPlane                      sketchPlane;
        public CurveLoopType                    curveLoopType;
        public int                              qmdSktPlnId;
    }

    /// <summary>
    /// Builds family profiles from the profiles of a product model.
    /// </summary>
    unsafe class CQmdToRfaProfile
    {
        Autodesk.Revit.DB.Document  m_familyDoc;
        QmdModel                    m_qmdModel;
        CRfaRefrencePlane           m_rfaRefPlanes;

        public CQmdToRfaProfile(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* qmdRfaMdl)
        {
            m_familyDoc = familyDoc;
            m_qmdModel  = Module1.mdl(qmdRfaMdl);
            m_rfaRefPlanes = new CRfaRefrencePlane(familyDoc);
        }

        /// <summary>
        /// One loop of lines through the points, closed back to the first point unless it is a
        /// path, drawn on a sketch plane hosted by the model's design plane.
        /// </summary>
        public CRfaProfile createProfile(List<XYZ> points, int qmdSktPlnId, CurveLoopType curveLoopType)
        {
            CRfaProfile profile     = new CRfaProfile();
            profile.qmdSktPlnId     = qmdSktPlnId;
            profile.curveLoopType   = curveLoopType;
            profile.sketchPlane     = SketchPlane.Create(m_familyDoc, m_rfaRefPlanes.refPlane(m_qmdModel, qmdSktPlnId).Id);

            List<CRfaProfilePoint> loopPoints = points.Select(p => new CRfaProfilePoint(p)).ToList();
            List<CRfaCurve> loop = new List<CRfaCurve>();
            int lineCount = curveLoopType == CurveLoopType.CLOSED ? loopPoints.Count : loopPoints.Count - 1;
            for (int i = 0; i < lineCount; i++)
            {
                CRfaLine line = new CRfaLine(loopPoints[i], loopPoints[(i + 1) % loopPoints.Count]);
                loop.Add(line);
                profile.curveArr.Append(line.curve);
            }
            profile.m_rfaProfilePoints.Add(loopPoints);
            profile.m_curveLstList.Add(loop);
            profile.curveArrArray.Append(profile.curveArr);
            return profile;
        }

        /// <summary>
        /// Wraps the sketch that Revit made for a solid with the profile it was built from.
        /// </summary>
        public CRfaSketch createSketch(Sketch sketch, CRfaProfile profile)
        {
            return new CRfaSketch(sketch, profile.m_curveLstList, profile.curveLoopType, profile.qmdSktPlnId);
        }

        static public XYZ xyz(double[] point)
        {
            return new XYZ(point[0], point[1], point[2]);
        }

        static public double paramValue(QmdModel qmdModel, string paramName)
        {
            return qmdModel.parameters.First(p => p.name == paramName).value;
        }

        /// <summary>
        /// Two unit axes in the plane of the given normal; for a normal along a model axis they
        /// are model axes too.
        /// </summary>
        static public void planeAxes(XYZ normal, out XYZ u, out XYZ v)
        {
            XYZ n   = normal.Normalize();
            u       = Math.Abs(n.Z) > 0.999 ? XYZ.BasisX : n.CrossProduct(XYZ.BasisZ).Normalize();
            v       = n.CrossProduct(u);
        }
    }
}
