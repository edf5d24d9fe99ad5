/*
 * Stand-in for the Miles Sound System (mss32.dll), which can't be had here. It holds only the
 * functions that KlangKollektor's FileInfo calls, with NMiles/Miles.cs's signatures. There is no
 * sound device: AIL_open_digital_driver gives NULL, so FileInfo takes its slow path. WAV images
 * are parsed here; MP3 images are decoded through libmpg123.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <mpg123.h>

typedef struct
{
	int32_t format;
	const void *data_ptr;
	uint32_t data_len;
	uint32_t rate;
	int32_t bits;
	int32_t channels;
	uint32_t samples;
	uint32_t block_size;
	const void *initial_ptr;
} AILSOUNDINFO;

enum
{
	AILFILETYPE_UNKNOWN = 0, AILFILETYPE_PCM_WAV = 1, AILFILETYPE_ADPCM_WAV = 2,
	AILFILETYPE_OTHER_WAV = 3, AILFILETYPE_VOC = 4, AILFILETYPE_MIDI = 5,
	AILFILETYPE_MPEG_L1_AUDIO = 11, AILFILETYPE_MPEG_L2_AUDIO = 12, AILFILETYPE_MPEG_L3_AUDIO = 13
};

#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_IMA_ADPCM 0x11

static const char *last_error = "";

static uint32_t le16(const unsigned char *p) { return p[0] | p[1] << 8; }
static uint32_t le32(const unsigned char *p) { return le16(p) | le16(p + 2) << 16; }

int32_t AIL_startup(void) { return 1; }
void AIL_shutdown(void) {}
void *AIL_open_digital_driver(uint32_t frequency, int32_t bits, int32_t channels, uint32_t flags) { return NULL; }
void AIL_close_digital_driver(void *driver) {}

/* Finds the chunk with the id in a RIFF WAVE image of the size; NULL when there is none. */
static const unsigned char *find_chunk(const unsigned char *wav, uint32_t size, const char *id, uint32_t *len)
{
	uint32_t pos = 12;
	while (pos + 8 <= size)
	{
		uint32_t l = le32(wav + pos + 4);
		if (0 == memcmp(wav + pos, id, 4) && l <= size - pos - 8)
		{
			*len = l;
			return wav + pos + 8;
		}
		pos += 8 + l + (l & 1);
	}
	return NULL;
}

static int is_wave(const unsigned char *p, uint32_t size)
{
	return size >= 12 && 0 == memcmp(p, "RIFF", 4) && 0 == memcmp(p + 8, "WAVE", 4);
}

static int32_t wave_type(uint32_t tag)
{
	if (WAVE_FORMAT_PCM == tag)
		return AILFILETYPE_PCM_WAV;
	if (WAVE_FORMAT_IMA_ADPCM == tag)
		return AILFILETYPE_ADPCM_WAV;
	return AILFILETYPE_OTHER_WAV;
}

int32_t AIL_file_type(const void *data, uint32_t size)
{
	const unsigned char *p = data;
	uint32_t len;
	if (is_wave(p, size))
	{
		const unsigned char *fmt = find_chunk(p, size, "fmt ", &len);
		return fmt && len >= 2 ? wave_type(le16(fmt)) : AILFILETYPE_UNKNOWN;
	}
	if (size >= 20 && 0 == memcmp(p, "Creative Voice File\x1a", 20))
		return AILFILETYPE_VOC;
	if (size >= 4 && 0 == memcmp(p, "MThd", 4))
		return AILFILETYPE_MIDI;
	if (size >= 10 && 0 == memcmp(p, "ID3", 3))
	{
		/* The tag's size is stored in 7 bits a byte; the first frame follows it. */
		uint32_t skip = 10 + ((p[6] & 0x7f) << 21 | (p[7] & 0x7f) << 14 | (p[8] & 0x7f) << 7 | (p[9] & 0x7f));
		if (skip >= size)
			return AILFILETYPE_MPEG_L3_AUDIO;
		p += skip;
		size -= skip;
	}
	if (size >= 2 && 0xff == p[0] && 0xe0 == (p[1] & 0xe0))
	{
		switch ((p[1] >> 1) & 3)
		{
		case 1: return AILFILETYPE_MPEG_L3_AUDIO;
		case 2: return AILFILETYPE_MPEG_L2_AUDIO;
		case 3: return AILFILETYPE_MPEG_L1_AUDIO;
		}
	}
	return AILFILETYPE_UNKNOWN;
}

/* samples counts the samples of all channels. */
int32_t AIL_WAV_info(const void *data, AILSOUNDINFO *info)
{
	const unsigned char *p = data;
	const unsigned char *fmt, *body, *fact;
	uint32_t size, fmt_len, body_len, fact_len, per_channel;

	if (NULL == p || !is_wave(p, 12))
		return 0;
	size = le32(p + 4) + 8;
	fmt = find_chunk(p, size, "fmt ", &fmt_len);
	body = find_chunk(p, size, "data", &body_len);
	if (NULL == fmt || fmt_len < 16 || NULL == body || 0 == le16(fmt + 2) || 0 == le32(fmt + 4))
		return 0;

	memset(info, 0, sizeof(*info));
	info->format = wave_type(le16(fmt));
	info->channels = le16(fmt + 2);
	info->rate = le32(fmt + 4);
	info->block_size = le16(fmt + 12);
	info->bits = le16(fmt + 14);
	info->data_ptr = body;
	info->initial_ptr = body;
	info->data_len = body_len;

	fact = find_chunk(p, size, "fact", &fact_len);
	if (NULL != fact && fact_len >= 4)
		per_channel = le32(fact);
	else if (AILFILETYPE_ADPCM_WAV == info->format && info->block_size > 4u * info->channels)
	{
		/* Each block holds a header sample and two samples a byte per channel after it. */
		uint32_t per_block = (info->block_size - 4 * info->channels) * 2 / info->channels + 1;
		uint32_t rest = body_len % info->block_size;
		per_channel = body_len / info->block_size * per_block;
		if (rest > 4u * info->channels)
			per_channel += (rest - 4 * info->channels) * 2 / info->channels + 1;
	}
	else
		per_channel = info->bits > 0 ? body_len * 8 / info->bits / info->channels : 0;
	info->samples = per_channel * info->channels;
	return 1;
}

/* Decodes an MP3 image into a 16 bit PCM WAV image, allocated with malloc. */
int32_t AIL_decompress_ASI(const void *indata, uint32_t insize, const char *extension,
	void **mem, uint32_t *memsize, void *callback)
{
	mpg123_handle *mh;
	const long *rates;
	size_t nrates, i, done, used = 0, capacity = 1 << 20;
	long rate = 0;
	int channels = 0, encoding, err;
	unsigned char *wav;

	if (NULL == extension || 0 != strcasecmp(extension, ".mp3"))
	{
		last_error = "no ASI decoder for this file type";
		return 0;
	}
	if (MPG123_OK != mpg123_init() || NULL == (mh = mpg123_new(NULL, &err)))
	{
		last_error = "MP3 decoder unavailable";
		return 0;
	}
	mpg123_format_none(mh);
	mpg123_rates(&rates, &nrates);
	for (i = 0; i < nrates; ++i)
		mpg123_format(mh, rates[i], MPG123_MONO | MPG123_STEREO, MPG123_ENC_SIGNED_16);
	mpg123_open_feed(mh);
	mpg123_feed(mh, indata, insize);

	wav = malloc(44 + capacity);
	for (;;)
	{
		if (capacity - used < 65536)
		{
			capacity *= 2;
			wav = realloc(wav, 44 + capacity);
		}
		err = mpg123_read(mh, wav + 44 + used, capacity - used, &done);
		used += done;
		if (MPG123_NEW_FORMAT == err)
			mpg123_getformat(mh, &rate, &channels, &encoding);
		else if (MPG123_OK != err)
			break;
	}
	mpg123_delete(mh);

	if (0 == used || 0 == rate)
	{
		free(wav);
		last_error = "no MPEG audio frames found";
		return 0;
	}

	memcpy(wav, "RIFF", 4);
	*(uint32_t *)(wav + 4) = 36 + used;
	memcpy(wav + 8, "WAVEfmt ", 8);
	*(uint32_t *)(wav + 16) = 16;
	*(uint16_t *)(wav + 20) = WAVE_FORMAT_PCM;
	*(uint16_t *)(wav + 22) = channels;
	*(uint32_t *)(wav + 24) = rate;
	*(uint32_t *)(wav + 28) = rate * channels * 2;
	*(uint16_t *)(wav + 32) = channels * 2;
	*(uint16_t *)(wav + 34) = 16;
	memcpy(wav + 36, "data", 4);
	*(uint32_t *)(wav + 40) = used;
	*mem = wav;
	*memsize = 44 + used;
	return 1;
}

void AIL_mem_free_lock(void *ptr)
{
	free(ptr);
}

/* The string stays the library's; the caller does not free it. */
const char *AIL_last_error(void)
{
	return last_error;
}
