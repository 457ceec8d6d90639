// One 4x reduction pass: each destination texel is the maximum of the 4 x 4 source texels under it.
Shader "Hidden/Max4xShader"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "black" {}
    }
    SubShader
    {
        Cull Off ZWrite Off ZTest Always

        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"

            sampler2D _MainTex;
            float4 _MainTex_TexelSize;

            float4 frag(v2f_img i) : SV_Target
            {
                // texel centres lie 0.5 and 1.5 texels either side of the block's centre
                float2 origin = i.uv - 1.5 * _MainTex_TexelSize.xy;
                float4 result = tex2D(_MainTex, origin);
                for(int y = 0; y < 4; ++y)
                    for(int x = 0; x < 4; ++x)
                        result = max(result, tex2D(_MainTex, origin + float2(x, y) * _MainTex_TexelSize.xy));
                return result;
            }
            ENDCG
        }
    }
}
