/// <summary>
/// Asks a running content provider transaction how far it got, from 0 to 1.
/// </summary>
public delegate float ContentProviderProgressReceiver();
