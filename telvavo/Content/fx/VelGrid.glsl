// Velocity grid (VelocityGrid.cs, vertex VGSprite): one 20x20 px quad per node around its Position
// (virtual 1280x720 pixels), sampling the node's cell of img/particles_velgrid, lit by its glow
// (COLOR0) and tint (COLOR1) over a faint base. Packed by GlslEffectProcessor.
uniform vec4 posFixup;
attribute vec2 POSITION0;
attribute vec2 POSITION1;
attribute vec3 COLOR0;
attribute vec3 COLOR1;
attribute vec2 TEXCOORD0;
varying vec2 uv;
varying vec3 col;
void main()
{
    vec2 p = POSITION1 + POSITION0 * 10.0;
    gl_Position = vec4(p.x / 640.0 - 1.0, 1.0 - p.y / 360.0, 0.0, 1.0);
    uv = TEXCOORD0 + (POSITION0 * 0.5 + 0.5) * (20.0 / 64.0);
    col = COLOR0 + COLOR1 + 0.04;
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#fragment
uniform sampler2D Texture;
varying vec2 uv;
varying vec3 col;
void main()
{
    vec4 t = texture2D(Texture, uv);
    gl_FragColor = vec4(t.rgb * col, t.a);
}
