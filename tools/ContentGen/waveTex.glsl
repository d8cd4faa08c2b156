#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
// waveTex: the texture coordinate moved sideways by a sine wave that travels with gametime
// (milliseconds, ps_uniforms_vec4[0].x).
uniform vec4 ps_uniforms_vec4[1];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	vec2 uv = vTexCoord0.xy;
	uv.x += sin(uv.y * 25.0 + ps_uniforms_vec4[0].x * 0.004) * 0.02;
	gl_FragColor = texture2D(ps_s0, uv) * vFrontColor;
}
