// Stand-in for the ModernWpfUI package: only the members MultiBackgrounds uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
