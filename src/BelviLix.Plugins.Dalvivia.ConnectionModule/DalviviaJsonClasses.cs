/*
 * Data shapes for a project with its units, a project list, a unit with its property groups, a
 * new-unit request, and key/value properties. Every list property starts empty rather than null,
 * so the checks and loops over a fresh instance need no null test.
 */
using System.Collections.Generic;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    #region project
    /// <summary>
    /// A project as the configurator returns it; AhuId is the unit that the last call added.
    /// </summary>
    public class RootProject
    {
        public string ProjectId { get; set; }
        public string AhuId { get; set; }
        public List<ProjectAhu> Ahus { get; set; } = new List<ProjectAhu>();

        /// <summary>
        /// A project is calculated when it has units and every one of them is calculated.
        /// </summary>
        public bool IsProjectCalculated
        {
            // A project with no units counts as not calculated. With two units of which one is
            // uncalculated, TrueForAll fails and the result is false.
            get { return Ahus.Count > 0 && Ahus.TrueForAll(ahu => ahu.IsCalculated); }
        }

        public bool IsSelectedAhuCalculated(string ahuId)
        {
            // False when no unit has this ID. If the ID appears more than once, one calculated
            // entry is enough for true.
            return Ahus.Exists(ahu => ahu.AhuId == ahuId && ahu.IsCalculated);
        }
    }

    public class ProjectAhu
    {
        public string AhuId { get; set; }
        public bool IsCalculated { get; set; }
    }

    public class AllProjects
    {
        public List<ProjectSummary> Projects { get; set; } = new List<ProjectSummary>();
    }

    public class ProjectSummary
    {
        public string Id { get; set; }
    }
    #endregion project

    #region unit
    public class RootAhu
    {
        public AhuProperties Ahu { get; set; }
    }

    public class AhuProperties
    {
        public List<Group> Groups { get; set; } = new List<Group>();
    }

    public class NewAhu
    {
        public string ProjectId { get; set; }
        public string AhuType { get; set; }
        public bool Active { get; set; }
    }
    #endregion unit

    #region properties
    public class Group
    {
        public List<Property> Properties { get; set; } = new List<Property>();
    }

    /// <summary>
    /// Adds the measurement unit to an inherited key and value. The groups below hold the base
    /// type, so their properties carry no unit.
    /// </summary>
    public class Property : PropertyWithoutMeasurementUnit
    {
        public string MeasurementUnit { get; set; }
    }

    public class GroupWithoutMeasurementUnit
    {
        public List<PropertyWithoutMeasurementUnit> Properties { get; set; } = new List<PropertyWithoutMeasurementUnit>();
    }

    public class PropertyWithoutMeasurementUnit
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    #endregion properties
}
