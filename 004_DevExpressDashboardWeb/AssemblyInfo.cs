// 005 (the WebForms layer) calls internal constructors of the configurator and the event arguments.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DashboardWeb.WebForms")]
