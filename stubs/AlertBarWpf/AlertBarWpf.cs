// Remplaçant du contrôle AlertBarWpf, qu'aucun registre ne sert ici : MainWindow le place sous le nom
// msgbar sans appeler aucun de ses membres, il reste donc un contrôle vide.
using System.Windows.Controls;

namespace Shos.AlertBarWpf
{
    public class AlertBarWpf : Control
    {
    }
}
