using ZalmeFen.ManagerService;

// The host composes this assembly's [Export(typeof(IParameter))] sets through MEF.
[assembly: ComponentMef(true)]
