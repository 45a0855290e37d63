using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// A family parameter that drives a solid, with the value it had in the model.
    /// </summary>
    class CFamilyParamDef
    {
        public string name;
        public double value;

        public CFamilyParamDef(string paramName, double paramValue)
        {
            name    = paramName;
            value   = paramValue;
        }
    }

    enum CSharedParamId
    {
        EnableLOD350,
        EnableLOD200
    }

    class CSharedParamDef
    {
        public string           name;
        public Guid             guid;
        public ParameterType    type;
    }

    /// <summary>
    /// The shared parameters that the converter adds to families. The LOD350 switch carries the
    /// name that the LOD formulas use.
    /// </summary>
    class CParamDefs
    {
        static CParamDefs               s_instance;
        Dictionary<CSharedParamId, CSharedParamDef> m_definitions = new Dictionary<CSharedParamId, CSharedParamDef>();

        CParamDefs()
        {
            m_definitions[CSharedParamId.EnableLOD350] = new CSharedParamDef() { name = CQmd2013ToRfa.LODParamName(LODLevel.LOD350), guid = new Guid("6c1b3e1e-5d0a-4f8e-9a3b-2f7d4c8e3501"), type = ParameterType.YesNo };
            m_definitions[CSharedParamId.EnableLOD200] = new CSharedParamDef() { name = "LOD200", guid = new Guid("6c1b3e1e-5d0a-4f8e-9a3b-2f7d4c8e3502"), type = ParameterType.YesNo };
        }

        static public CParamDefs instance(Autodesk.Revit.ApplicationServices.Application revit)
        {
            if (s_instance == null)
            {
                s_instance = new CParamDefs();
            }
            return s_instance;
        }

        public CSharedParamDef definition(CSharedParamId id)
        {
            return m_definitions[id];
        }
    }

    /// <summary>
    /// Adds shared parameters to a family through a shared parameter file of its own; the
    /// application's shared parameter file is put back on Dispose.
    /// </summary>
    class CParameterManager : IDisposable
    {
        const string                            m_groupName = "Welvidor";
        Autodesk.Revit.DB.Document              m_familyDoc;
        string                                  m_previousSharedParamFile;

        public CParameterManager(Autodesk.Revit.DB.Document familyDoc)
        {
            m_familyDoc                 = familyDoc;
            m_previousSharedParamFile   = familyDoc.Application.SharedParametersFilename;
        }

        /// <summary>
        /// Adds each listed shared parameter that the family does not have yet, as an instance
        /// parameter when isInstance is not 0. The category is the one the caller builds for;
        /// INVALID stands for any.
        /// </summary>
        public bool addSharedFamilyParameters(List<CSharedParamId> ids, BuiltInCategory category, int isInstance)
        {
            Autodesk.Revit.ApplicationServices.Application revit = m_familyDoc.Application;
            string sharedParamFile = Path.Combine(Path.GetTempPath(), "WelvidorSharedParameters.txt");
            if (!File.Exists(sharedParamFile))
            {
                File.WriteAllText(sharedParamFile, "*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n");
            }
            revit.SharedParametersFilename = sharedParamFile;
            DefinitionFile definitionFile = revit.OpenSharedParameterFile();
            DefinitionGroup group = definitionFile.Groups.get_Item(m_groupName) ?? definitionFile.Groups.Create(m_groupName);

            foreach (CSharedParamId id in ids)
            {
                CSharedParamDef paramDef = CParamDefs.instance(revit).definition(id);
                if (m_familyDoc.FamilyManager.get_Parameter(paramDef.guid) == null)
                {
                    ExternalDefinition definition = (ExternalDefinition)group.Definitions.get_Item(paramDef.name)
                                                    ?? (ExternalDefinition)group.Definitions.Create(new ExternalDefinitionCreationOptions(paramDef.name, paramDef.type) { GUID = paramDef.guid });
                    m_familyDoc.FamilyManager.AddParameter(definition, BuiltInParameterGroup.PG_VISIBILITY, isInstance != 0);
                }
            }
            return true;
        }

        public void Dispose()
        {
            m_familyDoc.Application.SharedParametersFilename = m_previousSharedParamFile;
        }
    }
}
