#!/usr/bin/env python3
# Writes tint.xnb beside this file: the "fx/tint" effect as MonoGame's MGFX bytecode (version 10,
# OpenGL profile) wrapped for Microsoft.Xna.Framework.Content.EffectReader. It stands in for the
# .fx file that mgcb's effect compiler (mgfxc, Windows only) would have built.
#
# One technique, one pass, a pixel shader only: colour = texel * vertex colour * Multiplier + Offset.
# The pass has no vertex shader, so SpriteBatch keeps the vertex shader and the MatrixTransform of
# its own SpriteEffect, which it applies before the custom effect's pass.
# Parameters: Multiplier (float4, default 1,1,1,1), Offset (float4, default 0,0,0,0), Texture.
# Run: python3 make_tint.py
import os
import struct
import zlib

PIXEL_GLSL = """#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[2];
#define ps_c0 ps_uniforms_vec4[0]
#define ps_c1 ps_uniforms_vec4[1]
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * ps_c0 + ps_c1;
}
"""


def i32(v):
	return struct.pack("<i", v)


def string(s):
	# .NET BinaryReader.ReadString: 7-bit encoded length, then UTF-8 bytes.
	data = s.encode("utf-8")
	n = len(data)
	out = bytearray()
	while True:
		b = n & 0x7F
		n >>= 7
		out.append(b | (0x80 if n else 0))
		if not n:
			return bytes(out) + data


def vector_param(name, default):
	# class Vector (1), type Single (3), semantic "", no annotations, 1 row x 4 columns,
	# no elements, no struct members, then the default floats.
	return (bytes([1, 3]) + string(name) + string("") + i32(0) + bytes([1, 4])
		+ i32(0) + i32(0) + struct.pack("<4f", *default))


def effect_body():
	body = bytearray()
	# Constant buffers: ps_uniforms_vec4 holds Multiplier (parameter 0) at 0 and Offset (1) at 16.
	body += i32(1) + string("ps_uniforms_vec4") + struct.pack("<h", 32)
	body += i32(2) + i32(0) + struct.pack("<H", 0) + i32(1) + struct.pack("<H", 16)
	# Shaders: one pixel shader.
	code = PIXEL_GLSL.encode("ascii")
	body += i32(1) + bytes([0]) + i32(len(code)) + code
	# Sampler: Sampler2D, texture slot 0, sampler slot 0, no state, "ps_s0", parameter 2 (Texture).
	body += bytes([1, 0, 0, 0, 0]) + string("ps_s0") + bytes([2])
	body += bytes([1, 0])  # constant buffer 0
	body += bytes([0])  # no vertex attributes
	# Parameters.
	body += i32(3)
	body += vector_param("Multiplier", (1.0, 1.0, 1.0, 1.0))
	body += vector_param("Offset", (0.0, 0.0, 0.0, 0.0))
	body += bytes([3, 7]) + string("Texture") + string("") + i32(0) + bytes([0, 0]) + i32(0) + i32(0)
	# Technique "Tint" with pass "P0": no vertex shader (-1), pixel shader 0, no render states.
	body += i32(1) + string("Tint") + i32(0)
	body += i32(1) + string("P0") + i32(0) + i32(-1) + i32(0) + bytes([0, 0, 0])
	return bytes(body)


def mgfx():
	body = effect_body()
	key = zlib.crc32(body)
	key = key - (1 << 32) if key >= (1 << 31) else key
	return b"MGFX" + bytes([10, 0]) + i32(key) + body + b"MGFX"


def xnb(effect):
	reader = ("Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics, "
		"Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553")
	# One type reader (version 0), no shared resources, then the object: reader index 1, size, bytes.
	payload = bytes([1]) + string(reader) + i32(0) + bytes([0]) + bytes([1]) + i32(len(effect)) + effect
	# Header: "XNB", platform 'd' (DesktopGL), format 5, no flags, total file size.
	return b"XNBd" + bytes([5, 0]) + i32(10 + len(payload)) + payload


if __name__ == "__main__":
	path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "tint.xnb")
	with open(path, "wb") as f:
		f.write(xnb(mgfx()))
