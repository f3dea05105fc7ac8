// Stand-in for Zenranix Studio Pro's modeler: giving a project a new ID (Zenranix.Modeler.Projects).
// The units the project contains (and the root itself) point at the new ID.
using Zenranix.Modeler.Core;

namespace Zenranix.Modeler.Projects
{
    public partial class Project
    {
        Guid IProject.ID
        {
            get => ID;
            set
            {
                var oldId = ID;
                foreach (var unit in units.Values.Where(u => u.ContainerID == oldId))
                {
                    unit.ContainerID = value;
                }
                units.Remove(oldId);
                ID = value;
                units[value] = this;
            }
        }

        /// <summary>The Sprintr app the project is linked to.</summary>
        public string SprintrProjectId
        {
            get => Get<string>("SprintrProjectId");
            set => Set("SprintrProjectId", value);
        }
    }
}
