/// <summary>
/// A parameterless function without a return value.
/// </summary>
public delegate void Function();
