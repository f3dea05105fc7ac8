// Stand-in for Zenranix Studio Pro's modeler: the security overview export (Zenranix.Modeler.WebUI.SecurityOverview).
// From the model it computes three reports, each a table: entity access (per entity and module role of its module:
// create, delete, the members it may read and write), document access (per page and microflow: the module roles
// allowed) and module roles (per module role: the user roles that hold it); a format renders them as JSON or Excel.
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using Zenranix.Modeler.Core;
using Zenranix.Modeler.Microflows;
using Zenranix.Modeler.Pages;
using Zenranix.Modeler.Projects;
using Zenranix.Modeler.Storage;
using Zenranix.Modeler.Utility;
using Zenranix.Modeler.Utility.Progress;

namespace Zenranix.Modeler.WebUI.SecurityOverview
{
    /// <summary>Studio Pro's message dialogs; mx shows none (it passes null).</summary>
    public interface IDialogs
    {
    }

    public record ReportTable(string Name, string[] Columns, List<object[]> Rows);

    public interface IExportFormat
    {
        /// <summary>Adds a report; a cell is a string, a bool or a list of strings.</summary>
        void Add(ReportTable table);

        void SaveToFile(Stream stream);
    }

    public class JsonExportFormat : IExportFormat
    {
        public readonly JObject rootObject = new JObject();

        public void Add(ReportTable table) =>
            rootObject[table.Name] = new JArray(table.Rows.Select(row =>
                new JObject(table.Columns.Select((column, i) => new JProperty(column, row[i] is IEnumerable<string> list ? new JArray(list) : JToken.FromObject(row[i]))))));

        public void SaveToFile(Stream stream)
        {
            using var writer = new StreamWriter(stream);
            writer.Write(rootObject.ToString());
        }
    }

    public class ExcelExportFormat : IExportFormat
    {
        private readonly XSSFWorkbook workbook = new XSSFWorkbook();

        public void Add(ReportTable table)
        {
            var sheet = workbook.CreateSheet(table.Name);
            var header = sheet.CreateRow(0);
            for (var i = 0; i < table.Columns.Length; i++)
                header.CreateCell(i).SetCellValue(table.Columns[i]);
            for (var r = 0; r < table.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (var i = 0; i < table.Columns.Length; i++)
                {
                    var cell = row.CreateCell(i);
                    switch (table.Rows[r][i])
                    {
                        case bool flag: cell.SetCellValue(flag); break;
                        case IEnumerable<string> list: cell.SetCellValue(string.Join(", ", list)); break;
                        default: cell.SetCellValue(table.Rows[r][i]?.ToString()); break;
                    }
                }
            }
        }

        public void SaveToFile(Stream stream) => workbook.Write(stream, false);
    }

    /// <summary>Computes the reports from the model of the modules the filter admits.</summary>
    public class SecurityReportService
    {
        private static readonly string[] AccessOrder = { "None", "ReadOnly", "ReadWrite" };
        private readonly IProject project;
        private readonly AppStoreModuleFilter moduleFilter;

        public SecurityReportService(IProject project, AppStoreModuleFilter moduleFilter)
        {
            this.project = project;
            this.moduleFilter = moduleFilter;
        }

        private IEnumerable<IModule> Modules => project.GetModules(ModuleTypeFilter.Regular, moduleFilter);

        private static StorageUnit Part(IModule module, string containment) =>
            ((StorageUnit)module).ContainedUnits.FirstOrDefault(u => u.ContainmentName == containment);

        private static IEnumerable<string> ModuleRoles(IModule module) =>
            Part(module, "ModuleSecurity")?.GetList<StorageObject>("ModuleRoles").Select(r => $"{module.Name}.{r.Get<string>("Name")}") ?? Enumerable.Empty<string>();

        public ReportTable GetEntityAccess()
        {
            var table = new ReportTable("EntityAccess", new[] { "Module", "Entity", "ModuleRole", "Create", "Delete", "Read", "Write" }, new List<object[]>());
            foreach (var module in Modules)
            {
                foreach (var entity in Part(module, "DomainModel")?.GetList<StorageObject>("Entities") ?? Enumerable.Empty<StorageObject>())
                {
                    var attributes = entity.GetList<StorageObject>("Attributes").ToList();
                    foreach (var role in ModuleRoles(module))
                    {
                        var rules = entity.GetList<StorageObject>("AccessRules").Where(r => (r.Get<List<string>>("ModuleRoles") ?? new List<string>()).Contains(role)).ToList();
                        var access = rules.Select(r => Array.IndexOf(AccessOrder, r.Get<string>("DefaultMemberAccessRights"))).DefaultIfEmpty(0).Max();
                        table.Rows.Add(new object[]
                        {
                            module.Name, entity.Get<string>("Name"), role,
                            rules.Any(r => r.Get<bool>("AllowCreate")), rules.Any(r => r.Get<bool>("AllowDelete")),
                            attributes.Where(_ => access >= 1).Select(a => a.Get<string>("Name")).ToList(),
                            attributes.Where(a => access >= 2 && a.Get<string>("Value") != "Calculated").Select(a => a.Get<string>("Name")).ToList()
                        });
                    }
                }
            }
            return table;
        }

        public ReportTable GetDocumentAccess()
        {
            var table = new ReportTable("DocumentAccess", new[] { "Module", "Document", "Type", "AllowedModuleRoles" }, new List<object[]>());
            foreach (var module in Modules)
            {
                foreach (var document in module.GetDocuments(true, true).Where(d => d.Unit is Page or Microflow))
                {
                    table.Rows.Add(new object[]
                    {
                        module.Name, document.Name, document.Unit.TypeName.Split('$')[1], document.Unit.Get<List<string>>("AllowedModuleRoles") ?? new List<string>()
                    });
                }
            }
            return table;
        }

        public ReportTable GetModuleRoles()
        {
            var userRoles = project.Security?.GetList<StorageObject>("UserRoles").ToList() ?? new List<StorageObject>();
            var table = new ReportTable("ModuleRoles", new[] { "Module", "ModuleRole", "UserRoles" }, new List<object[]>());
            foreach (var module in Modules)
            {
                foreach (var role in ModuleRoles(module))
                {
                    table.Rows.Add(new object[]
                    {
                        module.Name, role,
                        userRoles.Where(u => (u.Get<List<string>>("ModuleRoles") ?? new List<string>()).Contains(role)).Select(u => u.Get<string>("Name")).ToList()
                    });
                }
            }
            return table;
        }
    }

    public class SecurityReportExport
    {
        private readonly SecurityReportService service;
        private readonly IExportFormat format;

        public SecurityReportExport(IDialogs dialogs, SecurityReportService service, IExportFormat format)
        {
            this.service = service;
            this.format = format;
        }

        public void ExportEntityAccessData(IProgressInfo progress) => Export(progress, service.GetEntityAccess);

        public void ExportDocumentAccessData(IProgressInfo progress) => Export(progress, service.GetDocumentAccess);

        public void ExportModuleRoleData(IProgressInfo progress) => Export(progress, service.GetModuleRoles);

        private void Export(IProgressInfo progress, Func<ReportTable> report)
        {
            if (!progress.Cancelled)
                format.Add(report());
        }

        /// <summary>Writes the reports through the file system (the path must be allowed).</summary>
        public void SaveToFile(string path)
        {
            using var stream = DIContainer.ServiceLocator.ObsoleteResolve<IFileSystem>().OpenNewFileForWriting(path);
            format.SaveToFile(stream);
        }
    }
}
