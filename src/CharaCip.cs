/*
 * Sets a chip image's sprite by type and 1-based color, shakes it through a UIShake, or hides its
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharaCip : MonoBehaviour
{
    //UI
    [SerializeField]
    private List<Sprite> m_manSprite = default;

    [SerializeField]
    private List<Sprite> m_wumanSprite = default;
    [SerializeField]
    Image m_charaChipImage;
    [SerializeField]
    UIShake m_shake;

    // Start is called before the first frame update
    void Start()
    {
        // Falls back to a UIShake on this GameObject when none is assigned.
        if (m_shake == null)
        {
            m_shake = GetComponent<UIShake>();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetCharaCip(byte type,byte color)
    {
        // Type 1 reads m_wumanSprite and any other type m_manSprite, so color 2 picks index 1.
        m_charaChipImage.sprite = type == 1 ? m_wumanSprite[color - 1] : m_manSprite[color - 1];
    }
    public void Shake()
    {
        m_shake.ShakeStart(10, null);
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
