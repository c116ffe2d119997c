using System;
using GarraLix.AB;
using GarraLix.CommonInput;
using GarraLix.Scene;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class Copyright : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_scrollObject;

    [SerializeField]
    private float m_scrollValue;

    public static void Open()
    {
        AssetBundleUtility.AssetBundleLoadScene("Copyright", false, false, false);
    }

    void Start()
    {
        //上下入力でスクロール
        this.UpdateAsObservable()
            .Where(_ => InputManager.Instance.GetVerticalPow(0) > 0)
            .Subscribe(_ => Scroll(m_scrollValue))
            .AddTo(this);
        this.UpdateAsObservable()
            .Where(_ => InputManager.Instance.GetVerticalPow(0) < 0)
            .Subscribe(_ => Scroll(-m_scrollValue))
            .AddTo(this);

        //Cancelで削除する
        this.UpdateAsObservable()
            .Where(_ => InputManager.Instance.Just(ButtonType.B))
            .Subscribe(_ => Close())
            .AddTo(this);
    }

    void Update()
    {
    }

    void Scroll(float value)
    {
        var tmp = m_scrollObject;
        // Only the y coordinate changes; nothing clamps it, so scrolling continues past either end
        // of the content.
        tmp.localPosition =  tmp.localPosition + new Vector3(0, value, 0);
    }

    void Close()
    {
        SingletonMonoBehaviour<SceneManager>.Instance.PopScene();
    }
}
