// Stand-in for DOTween (a tween plug-in): only a using names it, so the namespace is empty.
namespace DG.Tweening { }
