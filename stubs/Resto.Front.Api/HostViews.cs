// Stand-in for iikoFront's Resto.Front.Api: the views of the host's restaurant, terminals group, terminal and settings.
using System;
using System.Globalization;

namespace Resto.Front.Api
{
    public class Restaurant
    {
        public Guid DepartmentId { get; set; }
        public string Name { get; set; }
        public int? CrmId { get; set; }
        public string LegalName { get; set; }
        public Currency Currency { get; set; }
        public string CompanyName { get; set; }
        public string IikoUid { get; set; }
        public string DepartmentCode { get; set; }
    }

    public class Currency
    {
        public string ShortName { get; set; }
    }

    public class TerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ServiceMode { get; set; }
    }

    public class Terminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class TerminalSettings
    {
        public bool IsMainTerminal { get; set; }
        public CultureInfo UICulture { get; set; }
    }
}
