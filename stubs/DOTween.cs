// Stand-in for DOTween, not DOTween itself: the Transform shortcuts that src/ calls. Tweens run in the
// host's frames with DOTween's default ease (out-quad), in the order they were made, so the newest on a
// transform wins.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        class Tween
        {
            public Transform target;
            public float elapsed, duration;
            public Action<float> apply;
        }
        static readonly List<Tween> tweens = new List<Tween>();

        static void Add(Transform target, float duration, Action<float> apply) => tweens.Add(new Tween { target = target, duration = duration, apply = apply });

        public static void DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.position;
            Add(target, duration, k => target.position = from + (endValue - from) * k);
        }
        public static void DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion from = target.rotation, to = Quaternion.Euler(endValue);
            // The shorter way round: q and -q are the same turn.
            float dot = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w, b0 = dot < 0 ? -1 : 1;
            Add(target, duration, k =>
            {
                float a = 1 - k, b = k * b0;
                var q = new Quaternion(from.x * a + to.x * b, from.y * a + to.y * b, from.z * a + to.z * b, from.w * a + to.w * b);
                float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                target.rotation = new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
            });
        }
        public static void DOComplete(this Transform target)
        {
            foreach (var tween in tweens.FindAll(t => t.target == target))
            {
                tween.apply(1);
                tweens.Remove(tween);
            }
        }
        public static void DOKill(this Transform target) => tweens.RemoveAll(t => t.target == target);

        internal static void Tick(float seconds)
        {
            foreach (var tween in tweens.ToArray())
            {
                tween.elapsed += seconds;
                float k = Math.Min(1, tween.elapsed / tween.duration);
                if (tween.target) tween.apply(k * (2 - k));
                if (!tween.target || k >= 1) tweens.Remove(tween);
            }
        }
    }
}
