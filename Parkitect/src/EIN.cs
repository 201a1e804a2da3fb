/// <summary>
/// The three ratings of a ride: excitement, intensity and nausea.
/// </summary>
public struct EIN
{
    public float excitement;
    public float intensity;
    public float nausea;

    public EIN(float excitement, float intensity, float nausea)
    {
        this.excitement = excitement;
        this.intensity = intensity;
        this.nausea = nausea;
    }
}
