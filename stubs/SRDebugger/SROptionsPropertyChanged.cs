// Stand-in for the SRDebugger plug-in's options-changed delegate that the project's SROptions raises.
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
