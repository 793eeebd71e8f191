#!/usr/bin/env python3
# Stands in for the XACT tool's build of the game's audio project: writes placeholder banks
# (sound.xgs, Wave Bank.xwb, Sound Bank.xsb) in the binary forms that MonoGame 3.8.3's
# AudioEngine, WaveBank and SoundBank read. Every cue plays its own short silent 16-bit PCM wave;
# the two music cues loop until stopped. Run from this folder: python3 make_banks.py
import struct

# In the order of the Sounds enum (Sound.cs).
CUES = ["drop", "explode", "wordHighlight1", "wordHighlight2", "wordHighlight3", "wordHighlight4",
        "levelUp", "gameOver", "menuSelect", "goldDebris", "bellding", "music_sheep",
        "music_sugarplum", "rotate", "cycle", "cycle2", "wordShrink"]
MUSIC = {"music_sheep", "music_sugarplum"}
CATEGORIES = ["Global", "Default", "Music"]
DEFAULT, MUSIC_CAT = 1, 2
WAVE_BANK_NAME = "Wave Bank"
RATE = 22050
SAMPLES = RATE // 10  # 0.1 s
VOLUME_0DB = 180  # XACT volume byte that MonoGame decodes to about 0 dB


def names(strings):
	return b"".join(s.encode("ascii") + b"\0" for s in strings)


def fixed(s, size):
	return s.encode("ascii").ljust(size, b"\0")


def settings():
	"""sound.xgs: categories Global, Default, Music; cue variables Distance, OrientationAngle."""
	header_size = 77
	cats = b""
	for name in CATEGORIES:
		# max instances (255 = no limit), fade in, fade out (ms), crossfade/behaviour,
		# a field the reader skips, volume, flags (1 = background music, 2 = public)
		flags = 2 | (1 if name == "Music" else 0)
		cats += struct.pack("<BHHBHBB", 255, 0, 0, 0, 0, VOLUME_0DB, flags)
	# Flags 1 = public, 4 = cue instance (not global), 8 = reserved; init, min, max
	variables = [("Distance", 1 | 4 | 8, 0.0, 0.0, 3.4028234663852886e38),
		("OrientationAngle", 1 | 4 | 8, 0.0, 0.0, 180.0)]
	vars_ = b"".join(struct.pack("<Bfff", f, i, lo, hi) for _, f, i, lo, hi in variables)
	cat_names = names(CATEGORIES)
	var_names = names(v[0] for v in variables)
	cat_off = header_size
	var_off = cat_off + len(cats)
	cat_names_off = var_off + len(vars_)
	var_names_off = cat_names_off + len(cat_names)
	header = struct.pack("<4sHHHIIB", b"XGSF", 0, 42, 0, 0, 0, 1)
	# categories, variables, two skipped, RPC curves, DSP presets, DSP parameters
	header += struct.pack("<7H", len(CATEGORIES), len(variables), 0, 0, 0, 0, 0)
	# category, variable offsets, four skipped, category names, variable names, RPC, skipped, DSP
	header += struct.pack("<11I", cat_off, var_off, 0, 0, 0, 0, cat_names_off, var_names_off, 0, 0, 0)
	assert len(header) == header_size
	return header + cats + vars_ + cat_names + var_names


def wave_bank():
	"""Wave Bank.xwb: version 44, in-memory, one entry per cue, track index = cue index."""
	header_size = 4 + 4 + 4 + 5 * 8
	data = struct.pack("<ii", 0, len(CUES)) + fixed(WAVE_BANK_NAME, 64)
	data += struct.pack("<iii", 24, 0, 4)  # metadata entry size, name entry size, alignment
	wave = bytes(SAMPLES * 2)
	# codec bits 0-1 (0 = PCM), channels bits 2-4, rate bits 5-22, block align bits 23-30
	fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23)
	meta = b""
	for i in range(len(CUES)):
		# flags/duration (skipped), format, offset in play region, length, loop start, loop length
		meta += struct.pack("<iiiiii", 0, fmt, i * len(wave), len(wave), 0, 0)
	play = wave * len(CUES)
	data_off = header_size
	meta_off = data_off + len(data)
	play_off = meta_off + len(meta)
	header = struct.pack("<4sii", b"WBND", 44, 44)
	# segments: bank data, entry metadata, seek tables, entry names, wave data
	for off, length in [(data_off, len(data)), (meta_off, len(meta)), (0, 0), (0, 0),
			(play_off, len(play))]:
		header += struct.pack("<ii", off, length)
	assert len(header) == header_size
	return header + data + meta + play


def sound_bank():
	"""Sound Bank.xsb: one simple cue per name, each pointing at its own sound.

	Sound effects are simple sounds in Default. Music cues are complex sounds in Music with one
	clip whose play-wave event loops forever (loop count 255)."""
	header_size = 74
	bank_names = fixed(WAVE_BANK_NAME, 64)
	cue_names = names(CUES)
	bank_names_off = header_size
	cue_names_off = bank_names_off + len(bank_names)
	cues_off = cue_names_off + len(cue_names)
	sounds_off = cues_off + 5 * len(CUES)
	sounds = b""
	sound_offsets = []
	for track, name in enumerate(CUES):
		at = sounds_off + len(sounds)
		sound_offsets.append(at)
		if name in MUSIC:
			# flags (1 = complex), category, volume, pitch, priority, skipped, clip count
			sounds += struct.pack("<BHBhBHB", 1, MUSIC_CAT, VOLUME_0DB, 0, 0, 0, 1)
			events_at = sounds_off + len(sounds) + struct.calcsize("<BIHH")  # just past the clip
			# clip: volume, event table offset, filter flags, filter frequency
			sounds += struct.pack("<BIHH", VOLUME_0DB, events_at, 0, 0)
			# event table: count; event 1 = play wave at time 0; skipped bytes, track,
			# wave bank, loop count (255 = forever), two skipped fields
			sounds += struct.pack("<BIH", 1, 1, 0)
			sounds += struct.pack("<BBHBBHH", 0, 0, track, 0, 255, 0, 0)
		else:
			# flags (0 = simple), category, volume, pitch, priority, skipped, track, wave bank
			sounds += struct.pack("<BHBhBHHB", 0, DEFAULT, VOLUME_0DB, 0, 0, 0, track, 0)
	cues = b"".join(struct.pack("<BI", 0, off) for off in sound_offsets)
	header = struct.pack("<4sHHHIIB", b"SDBK", 0, 43, 0, 0, 0, 1)
	# simple cues, complex cues, two skipped, wave banks, sounds, cue name table length, skipped
	header += struct.pack("<HHHHBHHH", len(CUES), 0, 0, 0, 1, len(CUES), len(cue_names), 0)
	# simple cues, complex cues, cue names, three skipped, wave bank names, three skipped
	header += struct.pack("<10I", cues_off, 0, cue_names_off, 0, 0, 0, bank_names_off, 0, 0, 0)
	assert len(header) == header_size
	return header + bank_names + cue_names + cues + sounds


for path, build in [("sound.xgs", settings), ("Wave Bank.xwb", wave_bank),
		("Sound Bank.xsb", sound_bank)]:
	with open(path, "wb") as f:
		f.write(build())
