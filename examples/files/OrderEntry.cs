/// <summary>
/// Script with one method that sets grdOrderLines' Text to a fixed caption.
/// </summary>
public class Script
{
    public void InitializeCustomCode()
    {
        grdOrderLines.Text = "Order lines";
    }
}
