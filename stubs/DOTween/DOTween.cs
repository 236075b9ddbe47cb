// Stand-in for Demigiant's DOTween (not the library): src imports DG.Tweening and takes nothing from it.
namespace DG.Tweening
{
}
