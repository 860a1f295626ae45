// Stand-in for the absent CY framework: CY.Belge document writer (MigraDoc → PDF), written from PoligonKatip's callers.
namespace CY.Belge;

/// <summary>A document with its header (firm, title, subtitle, number, date), rendered to PDF.</summary>
public sealed class BelgeYazici(string firma, string baslik, string? altBaslik, string? belgeNo, DateTime tarih) : BelgeIcerigi
{
    public string Firma { get; } = firma;
    public string Baslik { get; set; } = baslik;
    public string? AltBaslik { get; set; } = altBaslik;
    public string? BelgeNo { get; set; } = belgeNo;
    public DateTime Tarih { get; set; } = tarih;
    public SayfaBoyutu SayfaBoyutu { get; set; }
    public bool Yatay { get; set; }
    public bool Fis => SayfaBoyutu == SayfaBoyutu.Fis80;

    public byte[] Pdf() => throw new NotImplementedException();
}
