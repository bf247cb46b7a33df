/// <summary>
/// Which comdlg32 dialog LocalDialog.ShowDialog opens.
/// </summary>
public enum DialogType
{
    Open,
    Save,
}
