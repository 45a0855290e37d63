using Autodesk.Revit.DB;
using MagiQpdSrv;

namespace Welvidor.RevitCommonUtils
{
    enum CSubCategoryDefintionMethod
    {
        BY_QMD_EXISTENCE_PARAM
    }

    partial class CRfaSolid
    {
        /// <summary>
        /// A solid with an existence parameter goes into the subcategory named after it.
        /// </summary>
        public Category getSubcategory(CSubCategoryDefintionMethod method, string name)
        {
            if (method == CSubCategoryDefintionMethod.BY_QMD_EXISTENCE_PARAM)
            {
                m_subCategory = CQmd2013ToRfa.subCategoryByName(m_familyDoc, name);
            }
            return m_subCategory;
        }

        /// <summary>
        /// A solid drawn only at LOD 300 or 350 goes into that level's subcategory instead.
        /// </summary>
        unsafe public Category getLODSubcategory()
        {
            int lod = Module1.sld(m_sd).lod;
            if (lod == 300 || lod == 350)
            {
                m_subCategory = CQmd2013ToRfa.subCategoryByName(m_familyDoc, CQmd2013ToRfa.LODSubCatName(lod == 300 ? LODLevel.LOD300 : LODLevel.LOD350));
            }
            return m_subCategory;
        }
    }
}
