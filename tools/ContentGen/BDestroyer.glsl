#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
// BDestroyer: the bunker as it was, fully transparent inside the circle of radius around position.
// position is the hit point in texture units (ps_uniforms_vec4[0].x, [1].x); radius is [2].x.
uniform vec4 ps_uniforms_vec4[3];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
	vec2 position = vec2(ps_uniforms_vec4[0].x, ps_uniforms_vec4[1].x);
	vec4 colour = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	gl_FragColor = distance(vTexCoord0.xy, position) < ps_uniforms_vec4[2].x ? vec4(0.0) : colour;
}
