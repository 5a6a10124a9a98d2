namespace Telreto.ParallaxLayerSlider
{
    // 레이어 슬라이더 설정.
    // Unity에서는 1픽셀이 완전 1로 계산되신 않고 100 pixel/1 unity로 계산됩니다.
    // 따라서 unity 단위의 px 비율에 따른 설정을 이곳에서 진행합니다.
    public class LayerConfig
    {
        // 1px 당 unity 단위.
        public static readonly float PixelToWorldRatio = 100f;
    }
}
