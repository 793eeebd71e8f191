# Writes the placeholder textures in this folder: they stand in for the game's missing artwork.
# Each file is one flat colour; the rectangles only set where it is opaque or see-through.
# Run from anywhere with: python3 make_placeholders.py (standard library only).
import os, struct, zlib

W, H = 1280, 720
# Play fields (screen pixels): single player at (476,111), versus at (150,113) and (800,113);
# 9 by 14 cells of 36 px. Frames put a 12 px ring round them.
def ring(x, y, a=255, well=48):
	return [(x - 12, y - 12, x + 336, y + 516, a), (x, y, x + 324, y + 504, well)]
CENTER, LEFT, RIGHT = (476, 111), (150, 113), (800, 113)
def clear(w=W, h=H):
	return [(0, 0, w, h, 0)]
def full(a=255):
	return [(0, 0, W, H, a)]
def tile(a=255):
	return [(0, 0, 36, 36, 0), (1, 1, 35, 35, a)]
def panels_1p():
	return clear() + [(100, 130, 458, 640, 255), (820, 105, 1090, 650, 255)]
def panel_2p():
	return clear() + [(496, 105, 782, 640, 255)]

# name: (width, height, rgb, rectangles (x0, y0, x1, y1, alpha), later ones win)
TEXTURES = {
	"bg_gradient": (W, H, (220, 220, 220), full()),
	"bg_checker": (1380, 820, (255, 255, 255), "checker"),
	"bg_shadyoverlay": (W, H, (0, 0, 0), full(64)),
	"bg_leaderboard": (W, H, (52, 64, 78), full()),
	"bg_lobby": (W, H, (58, 72, 62), full()),
	"bg_locked": (W, H, (78, 58, 64), full()),
	"bg_locked_arcade": (W, H, (78, 58, 64), full(200)),
	"bg_unlock": (W, H, (70, 62, 84), full()),
	"bg_thankyou": (W, H, (56, 78, 74), full()),
	"titleScreen": (W, H, (44, 54, 82), full()),
	"optionScreen": (W, H, (64, 60, 80), full()),
	"loading": (W, H, (66, 58, 88), full()),
	"zalnorelLogo": (634, 186, (60, 110, 112), None),
	"credits": (525, 1000, (88, 80, 104), None),
	"ui_puzzFrame_center": (W, H, (200, 200, 200), clear() + ring(*CENTER)),
	"ui_puzzFrame_center_ovl": (W, H, (255, 255, 255), clear() + ring(*CENTER, 64, 0)),
	"ui_puzzFrame_left": (W, H, (200, 200, 200), clear() + ring(*LEFT)),
	"ui_puzzFrame_left_ovl": (W, H, (255, 255, 255), clear() + ring(*LEFT, 64, 0)),
	"ui_puzzFrame_right": (W, H, (200, 200, 200), clear() + ring(*RIGHT)),
	"ui_puzzFrame_right_ovl": (W, H, (255, 255, 255), clear() + ring(*RIGHT, 64, 0)),
	"ui_puzzFrame_right_bigRace": (W, H, (150, 150, 150), clear() + [(788, 95, 1136, 630, 255)]),
	"ui_1players_marathon": (W, H, (52, 62, 86), panels_1p()),
	"ui_1players_arcade": (W, H, (46, 74, 78), panels_1p()),
	"ui_1players_timed": (W, H, (74, 56, 80), panels_1p()),
	"ui_2players_race": (W, H, (52, 62, 86), panel_2p()),
	"ui_2players_battle": (W, H, (82, 58, 56), panel_2p()),
	"ui_tutorial_move": (280, 200, (235, 235, 245), full(96)),
	"ui_tutorial_cycle": (360, 240, (235, 235, 245), full(96)),
	"ui_tutorial_spin": (310, 280, (235, 235, 245), full(96)),
	"ui_arrow_up": (30, 16, (225, 225, 210), None),
	"ui_arrow_down": (30, 16, (225, 225, 210), None),
	"ui_checkmark": (28, 28, (110, 170, 110), None),
	"speaker_on": (28, 28, (120, 180, 120), None),
	"speaker_off": (28, 28, (130, 130, 130), None),
	"tile_1": (36, 36, (150, 170, 200), tile()),
	"tile_2": (36, 36, (150, 195, 160), tile()),
	"tile_3": (36, 36, (205, 185, 140), tile()),
	"tile_4": (36, 36, (190, 160, 200), tile()),
	"tile_5": (36, 36, (140, 195, 200), tile()),
	"tile_6": (36, 36, (215, 165, 135), tile()),
	"tile_8": (36, 36, (200, 150, 160), tile()),
	"tile_10": (36, 36, (165, 165, 210), tile()),
	"gold": (36, 36, (215, 185, 90), tile()),
	"bomb_sml": (36, 36, (80, 80, 92), tile()),
	"bomb_big": (36, 36, (150, 62, 60), tile()),
	"explosion": (160, 160, (240, 170, 90), [(0, 0, 160, 160, 144)]),
	"particle": (24, 24, (240, 220, 190), [(0, 0, 24, 24, 192)]),
	"levelUp_Star": (128, 128, (250, 235, 170), [(0, 0, 128, 128, 192)]),
}
for i in range(1, 7):
	TEXTURES["goldDebris_%d" % i] = (20, 20, (215, 185, 90), None)

def alpha_rows(w, h, rects):
	if rects == "checker":
		# 50 px squares, so the 100 px scroll in Background.cs wraps without a jump.
		return [bytes(255 if (x // 50 + y // 50) % 2 == 0 else 0 for x in range(w)) for y in range(h)]
	rows = [bytearray([255]) * w for _ in range(h)]
	for x0, y0, x1, y1, a in rects or []:
		for y in range(max(y0, 0), min(y1, h)):
			rows[y][max(x0, 0):min(x1, w)] = bytes([a]) * (min(x1, w) - max(x0, 0))
	return rows

def write_png(path, w, h, rgb, rects):
	raw = bytearray()
	for row in alpha_rows(w, h, rects):
		raw.append(0)
		for a in row:
			raw += bytes(rgb) + bytes([a])
	def chunk(kind, data):
		return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
	with open(path, "wb") as f:
		f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
			+ chunk(b"IDAT", zlib.compress(bytes(raw), 9)) + chunk(b"IEND", b""))

if __name__ == "__main__":
	here = os.path.dirname(os.path.abspath(__file__))
	for name, (w, h, rgb, rects) in sorted(TEXTURES.items()):
		write_png(os.path.join(here, name + ".png"), w, h, rgb, rects)
