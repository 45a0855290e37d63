// Stand-in for MagiQpdSrv, the native product-model server (stubs/): it cannot be had here. The
// models are unmanaged structs, as the converter's pointers need; a product model (a main model
// and its sub-models) is read from a small JSON file, and Module1 answers from it.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace MagiQpdSrv
{
    public struct CQmodel { public int iMdl; }
    public struct CQmodelRfa { public int iJis; public int iMdl; }
    public struct CQmrSolid { public int iMdl; public int iSld; }
    public struct CGmModel { public int iMdl; }

    public class QmdParameter { public string name; public string type; public double value; public string formula; }
    public class QmdPlane { public int id; public string name; public double[] origin; public double[] normal; }
    public class QmdDimension { public int[] planes; public string parameter; }
    public class QmdCoordinateSystem { public int id; public double[] origin; public double[] x; public double[] y; }
    public class QmdSolid
    {
        public string kind; public bool isVoid; public int material; public string existence; public int lod;
        public int plane; public double[][] profile; public string height; public double[][] axis; public int pathPlane; public double[][] path;
    }
    public class QmdConnector
    {
        public double[] position; public double[] direction; public int host; public int[] lockPlanes;
        public string diameter; public string width; public string height; public string system;
    }
    public class QmdModel
    {
        public string name; public string typeName; public int iJis;
        public List<QmdParameter> parameters = new List<QmdParameter>();
        public List<QmdPlane> planes = new List<QmdPlane>();
        public List<QmdDimension> dimensions = new List<QmdDimension>();
        public List<QmdCoordinateSystem> coordinateSystems = new List<QmdCoordinateSystem>();
        public List<QmdSolid> solids = new List<QmdSolid>();
        public List<QmdConnector> connectors = new List<QmdConnector>();
        public List<QmdModel> subModels = new List<QmdModel>();
    }

    public static unsafe class Module1
    {
        static readonly List<QmdModel> s_models = new List<QmdModel>();

        /// <summary>Reads a product model; its sub-models follow the main model in the store.</summary>
        public static CQmodel* load(string path)
        {
            QmdModel main = JsonConvert.DeserializeObject<QmdModel>(File.ReadAllText(path));
            CQmodel* qm = alloc<CQmodel>();
            qm->iMdl = s_models.Count;
            s_models.Add(main);
            s_models.AddRange(main.subModels);
            return qm;
        }

        /// <summary>The main model (0) or sub-model i (1 to isx) of a product model.</summary>
        public static CQmodelRfa* rfa(CQmodel* qm, int i)
        {
            CQmodelRfa* rfa = alloc<CQmodelRfa>();
            rfa->iMdl = qm->iMdl + i;
            rfa->iJis = s_models[rfa->iMdl].iJis;
            return rfa;
        }

        public static QmdModel mdl(CQmodelRfa* rfa) { return s_models[rfa->iMdl]; }

        /// <summary>Number of sub-models.</summary>
        public static int isx(CQmodelRfa* rfa) { return mdl(rfa).subModels.Count; }

        public static CQmrSolid* isd(CQmodelRfa* rfa, int i)
        {
            CQmrSolid* sd = alloc<CQmrSolid>();
            sd->iMdl = rfa->iMdl;
            sd->iSld = i;
            return sd;
        }

        public static QmdSolid sld(CQmrSolid* sd) { return s_models[sd->iMdl].solids[sd->iSld]; }

        /// <summary>Material id of a solid.</summary>
        public static int iri(CQmrSolid* sd) { return sld(sd).material; }

        /// <summary>Whether a solid has an existence parameter.</summary>
        public static bool irk(CQmrSolid* sd) { return !string.IsNullOrEmpty(sld(sd).existence); }

        /// <summary>Name of a solid's existence parameter.</summary>
        public static char[] irl(CQmrSolid* sd) { return sld(sd).existence.ToCharArray(); }

        static T* alloc<T>() where T : unmanaged
        {
            T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *p = default(T);
            return p;
        }
    }
}
