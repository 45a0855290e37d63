/*
 * Turns a native solid description into a Revit extrusion, revolution or sweep inside a family
 * document. CRfaSolid's constructor gathers what every solid needs: the material id, a constraint
 * manager with its own view and reference-plane wrappers, the sub-model flag, an optional
 * visibility parameter with its subcategory, and an LOD subcategory when iJis is 2. Each
 * subclass's create reads the solid through Module1.sld, builds profiles with CQmdToRfaProfile,
 * makes the Revit element and stores it in m_solidElement, which setVisibility and
 * mappedVisibleParam use afterwards. isVoid must be set before create, since it selects solid or
 * void.
 */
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
using System.Linq;

namespace Welvidor.RevitCommonUtils
{
    partial class CRfaSolid
    {
        bool                               m_isVoid; 
        int                                m_qmdId;
        Autodesk.Revit.DB.Category                                m_subCategory;
        int                                m_qmdMaterialId;
        bool m_isSubModel;

        protected Autodesk.Revit.DB.Document      m_familyDoc;
        protected FamilyItemFactory m_familyCreator;
        unsafe protected CQmodelRfa* m_qmdRfaMdl;
        unsafe protected CQmrSolid* m_sd;
        protected CQmdToRfaProfile m_qmdToRfaProfile;
        protected CQmdToRfaConstrainsManager m_ConsMgr;
        protected Element                               m_solidElement;
        protected string m_visibleParam;
        /// <summary>
        /// Reads from the native pointers here, and create reads m_sd again later, so both pointers
        /// must stay valid until create has run.
        /// </summary>
        unsafe public CRfaSolid(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
        {
            m_familyDoc     = familyDoc;
            m_familyCreator = m_familyDoc.FamilyCreate;
            m_qmdRfaMdl     = qmdRfaMdl;
            m_sd            = sd;
            qmdMaterialId   = (Int32)Module1.iri( m_sd );

            CRfaView rfaViews               = new CRfaView( familyDoc );
            CRfaRefrencePlane  refPlane     = new CRfaRefrencePlane( familyDoc );
            m_ConsMgr                       = new CQmdToRfaConstrainsManager(familyDoc, rfaViews, refPlane, rotating_CsId);
            // A model counts as a sub-model only when iJis is 2 and Module1.isx returns more than
            // 0, and the constraint manager gets the same flag.
            if((Int32)qmdRfaMdl->iJis == 2 && (Int32)Module1.isx(qmdRfaMdl) > 0)
            {
                isSubModel = true;
            }
            else
            {
                isSubModel = false;
            }
            m_ConsMgr.isSubModel            = isSubModel;
            // When Module1.irk is true, the name from Module1.irl is kept for mappedVisibleParam
            // and also selects the subcategory; otherwise m_visibleParam stays null.
            if ( Module1.irk( m_sd ) )
            {
                m_visibleParam = new string( Module1.irl( m_sd ) );
                getSubcategory( CSubCategoryDefintionMethod.BY_QMD_EXISTENCE_PARAM, new string( Module1.irl( m_sd ) ) );
            }

            if ((Int32)qmdRfaMdl->iJis == 2)
            {
                getLODSubcategory();
            }
        }

        /// <summary>
        /// The base version returns false; the subclasses below override it to build their element.
        /// </summary>
        public virtual bool create()
        {
            return false;
        }

        public virtual bool addConstrains()
        {
            return false;
        }

        /// <summary>
        /// Returns false until create has set the element; after that it returns what setting the
        /// family-element visibility parameter reports.
        /// </summary>
        public bool setVisibility( int visibility )
        {
            bool result;
            Parameter param = null;
            if (m_solidElement != null)
            {
                param   = m_solidElement.get_Parameter(BuiltInParameter.FAMILY_ELEM_VISIBILITY);
                result  = param.Set(visibility);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Succeeds only when a visibility name was read, the family has a parameter with that
        /// name, the element has a visible parameter and the family parameter is yes/no; the
        /// element's visibility then follows that family parameter. Any failed check returns false
        /// without changes. Run it after create, because m_solidElement is read once a name exists.
        /// </summary>
        public bool mappedVisibleParam()
        {
            bool result;
            FamilyParameter param       = null;
            Parameter param1            = null;
            result                      = true;
            if (m_visibleParam != null)
            {
                param           = m_familyDoc.FamilyManager.get_Parameter(m_visibleParam);
                param1          = m_solidElement.get_Parameter(BuiltInParameter.IS_VISIBLE_PARAM);
                if (param != null && param1 != null)
                {
                    if (param.Definition.ParameterType == ParameterType.YesNo)
                    {
                        m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(param1, param);
                        result = result && true;
                    }
                    else
                    {
                        result = result && false;
                    }
                }
                else
                {
                    result = result && false;
                }
            }
            else
            {
                result = result && false;
            }
            return result;
        }

        public virtual bool setSubcategoryToElement()
        {
            return false;
        }

         public Element solidElement
        {
            get { return m_solidElement; }
        }

         public bool isVoid
        {
            get { return m_isVoid; }
            set { m_isVoid = value; }
        }
    	public int qmdId
        {
            get { return m_qmdId; }
            set { m_qmdId = value; }
        }
    	public Autodesk.Revit.DB.Category subCategory
        {
            get { return m_subCategory; }
            set { m_subCategory = value; }
        }
    	public int qmdMaterialId
        {
            get { return m_qmdMaterialId; }
            set { m_qmdMaterialId = value; }
        }

        public bool isSubModel
        {
            get { return m_isSubModel; }
            set { m_isSubModel = value; }
        }
    }

    class CRfaExtrusions : CRfaSolid
    {
        CFamilyParamDef m_heightParam;
        int m_rotating_CsId;
        CRfaSketch m_profile;
        unsafe public CRfaExtrusions(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
            :base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
            m_rotating_CsId = rotating_CsId;
        }

        /// <summary>
        /// The profile is extruded from its sketch plane by the model value of the height
        /// parameter, and the extrusion's end is bound to that parameter.
        /// </summary>
        unsafe public override bool create()
        {
            QmdSolid qmdSolid       = Module1.sld(m_sd);
            // Pairs the model's height parameter name with its value in the model; for example, a
            // value of 0.5 gives an extrusion ending 0.5 from its sketch plane. The family must
            // already have a parameter with that name for the association below.
            m_heightParam           = new CFamilyParamDef(qmdSolid.height, CQmdToRfaProfile.paramValue(Module1.mdl(m_qmdRfaMdl), qmdSolid.height));
            CRfaProfile rfaProfile  = m_qmdToRfaProfile.createProfile(qmdSolid.profile.Select(CQmdToRfaProfile.xyz).ToList(), qmdSolid.plane, CurveLoopType.CLOSED);
            // !isVoid is the solid flag, so a void extrusion passes false.
            Extrusion extrusion     = m_familyCreator.NewExtrusion(!isVoid, rfaProfile.curveArrArray, rfaProfile.sketchPlane, m_heightParam.value);
            m_familyDoc.FamilyManager.AssociateElementParameterToFamilyParameter(extrusion.get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM), m_familyDoc.FamilyManager.get_Parameter(m_heightParam.name));
            // The wrapper is built from the sketch Revit made for the extrusion, so origin and
            // normal come from that sketch.
            m_profile               = m_qmdToRfaProfile.createSketch(extrusion.Sketch, rfaProfile);
            m_solidElement          = extrusion;
            return true;
        }

        public CFamilyParamDef height
        {
            get { return m_heightParam; }
        }

        public CRfaSketch profile
        {
            get { return m_profile; }
        }
    }

    class CRfaRevolution : CRfaSolid
    {
        ModelLine m_axis;
        CRfaLine m_axisRfaLine;
        CRfaSketch m_profile;
        unsafe public CRfaRevolution(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
            :base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
        }

        /// <summary>
        /// The profile is revolved a full turn about the model's axis, drawn as a model line on
        /// the profile's sketch plane.
        /// </summary>
        unsafe public override bool create()
        {
            QmdSolid qmdSolid       = Module1.sld(m_sd);
            CRfaProfile rfaProfile  = m_qmdToRfaProfile.createProfile(qmdSolid.profile.Select(CQmdToRfaProfile.xyz).ToList(), qmdSolid.plane, CurveLoopType.CLOSED);
            // axis[0] and axis[1] are the ends of the revolve axis. The model line drawn from them
            // lies on the profile's sketch plane, and the same line drives the revolution.
            m_axisRfaLine           = new CRfaLine(new CRfaProfilePoint(CQmdToRfaProfile.xyz(qmdSolid.axis[0])), new CRfaProfilePoint(CQmdToRfaProfile.xyz(qmdSolid.axis[1])));
            m_axis                  = (ModelLine)m_familyCreator.NewModelCurve(m_axisRfaLine.curve, rfaProfile.sketchPlane);
            // Angles 0 to 2π give a full 360° turn.
            Revolution revolution   = m_familyCreator.NewRevolution(!isVoid, rfaProfile.curveArrArray, rfaProfile.sketchPlane, (Line)m_axisRfaLine.curve, 0, 2 * Math.PI);
            m_profile               = m_qmdToRfaProfile.createSketch(revolution.Sketch, rfaProfile);
            m_solidElement          = revolution;
            return true;
        }

        public ModelLine axis
        {
            get { return m_axis; }
        }

        public CRfaSketch profile
        {
            get { return m_profile; }
        }
    }

    class CRfaSweep : CRfaSolid
    {
        CRfaSketch m_profilePath;
        int m_rotating_CsId;
        CRfaSketch m_profile;
        unsafe public CRfaSweep(Autodesk.Revit.DB.Document familyDoc, CQmodelRfa* qmdRfaMdl, CQmrSolid* sd, int rotating_CsId)
            :base(familyDoc, qmdRfaMdl, sd, rotating_CsId)
        {
            m_rotating_CsId = rotating_CsId;
            m_qmdToRfaProfile = new CQmdToRfaProfile(familyDoc, qmdRfaMdl);
        }

        /// <summary>
        /// The profile is swept along the model's open path, drawn on the path's sketch plane,
        /// with the profile at the start of the path's first curve.
        /// </summary>
        unsafe public override bool create()
        {
            QmdSolid qmdSolid       = Module1.sld(m_sd);
            // The path is built as an open loop and the profile as a closed one; the profile is
            // then wrapped as a curve-loops profile for the sweep.
            CRfaProfile rfaPath     = m_qmdToRfaProfile.createProfile(qmdSolid.path.Select(CQmdToRfaProfile.xyz).ToList(), qmdSolid.pathPlane, CurveLoopType.OPEN);
            CRfaProfile rfaProfile  = m_qmdToRfaProfile.createProfile(qmdSolid.profile.Select(CQmdToRfaProfile.xyz).ToList(), qmdSolid.plane, CurveLoopType.CLOSED);
            SweepProfile sweepProfile = m_familyDoc.Application.Create.NewCurveLoopsProfile(rfaProfile.curveArrArray);
            Sweep sweep             = m_familyCreator.NewSweep(!isVoid, rfaPath.curveArr, rfaPath.sketchPlane, sweepProfile, 0, ProfilePlaneLocation.Start);
            // Both wrappers come from the sweep's own sketches, so profilePath and profile reflect
            // the created element rather than the inputs.
            m_profilePath           = m_qmdToRfaProfile.createSketch(sweep.PathSketch, rfaPath);
            m_profile               = m_qmdToRfaProfile.createSketch(sweep.ProfileSketch, rfaProfile);
            m_solidElement          = sweep;
            return true;
        }

        public CRfaSketch profilePath
        {
            get { return m_profilePath; }
        }

        public CRfaSketch profile
        {
            get { return m_profile; }
        }
    }
}
