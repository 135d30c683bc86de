/*
 * Spawns a world-space TextMeshPro label with an amount. Damage shows in red with a minus sign and
 * healing in green with a plus. Its own Update then moves the label upward and fades it out until
 * it destroys its GameObject.
 */
using TMPro;
using UnityEngine;

namespace MMORPG.Game
{
    /// <summary>
    /// Número de dano/cura flutuante: texto no mundo "-N" (vermelho) ou "+N" (verde)
    /// que sobe, esmaece e some.
    /// </summary>
    public class DamageNumber : MonoBehaviour
    {
        private const float Lifetime = 0.8f;
        private const float RiseSpeed = 1.5f;   // unidades/s

        private TextMeshPro _text;
        private Color _color;
        private float _t;

        public static GameObject Spawn(Vector3 pos, int amount, bool heal)
        {
            var go = new GameObject("DamageNumber");
            go.transform.position = pos;
            var dn = go.AddComponent<DamageNumber>();
            dn._color = heal ? new Color(0.4f, 1f, 0.4f) : new Color(1f, 0.3f, 0.3f);
            dn._text = go.AddComponent<TextMeshPro>();
            dn._text.text = (heal ? "+" : "-") + amount;
            dn._text.fontSize = 3f;
            dn._text.fontStyle = FontStyles.Bold;
            dn._text.alignment = TextAlignmentOptions.Center;
            dn._text.color = dn._color;
            dn._text.sortingOrder = 40;
            return go;
        }

        private void Update()
        {
            _t += Time.deltaTime;
            transform.position += Vector3.up * RiseSpeed * Time.deltaTime;
            var c = _color;
            // Alpha falls in a straight line with elapsed time. At 0.4 s it is 0.5, and at 0.8 s
            // it reaches 0, at which point the object is destroyed after rising about 1.2 units in
            // total.
            c.a = Mathf.Clamp01(1f - _t / Lifetime);
            _text.color = c;
            if (_t >= Lifetime) Destroy(gameObject);
        }
    }
}
