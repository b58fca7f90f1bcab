/*
 * Renders one tick of the keyboard audio-bloom lighting for one LED region. It fills an array of
 * frames, one per ring step, where frame i lights a diamond of keys around the board's middle
 * keys. The colour is either one fixed colour (Static) or is sampled from a horizontally scrolling
 * gradient (Wave). State kept between calls lives on region.LedDynamic: LedTimer, WaveParam.Flag
 * and Idx, and the MatrixColor and MatrixBgColor grids. After the frames are built, a background
 * pass either dims unlit pixels from MatrixColor or blacks out the background, and writes the
 * result into LedFramMatrix too. The frames, the background and the audio levels then go to
 * ParseKeyboardAudioBloomData when a level object is given.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using HidControl;

namespace BelteTor
{
	public partial class TgDevice : TgDeviceBase
	{
		/// <summary>
		/// Builds one audio-bloom update for a keyboard region: a set of ring frames growing
		/// outward from the middle keys, a background layer, and then hands both to the keyboard
		/// parser with the audio levels. Always returns true. The device must be a TgKeyboard,
		/// because the cast here is unchecked and throws for any other device type.
		/// </summary>
		public virtual bool MultiLedEffectAudioBloom(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
		{
			// Ring shapes are addressed through this list of middle-key positions, indexed around
			// MatrixX / 2. Rings reach from MatrixX / 2 - 3 up to MatrixX / 2 + 2, so the list
			// must hold at least MatrixX / 2 + 3 entries. Column offsets run up to ±3 around each
			// stored key, so those keys must sit at least three columns inside the frame, or the
			// writes go out of bounds.
			List<TgKeyboard.KeyPosition> middleKeypositions = ((TgKeyboard)device).middleKeypositions;
			// LedTimer works as a first-run latch. The single colour is picked from the profile
			// only on the first call, and stays fixed until LedTimer is reset back to zero.
			if (region.LedDynamic.LedTimer == 0)
			{
				// RandColor is the only colour the Static rings and the MatrixColor fill use.
				// Because it is read back from the region on every later call, a new profile
				// colour takes effect only after LedTimer returns to zero.
				region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam, 0);
				// This method only ever raises LedTimer from 0 to 1. Nothing here counts it
				// further, so it acts purely as a flag and not as a tick counter.
				region.LedDynamic.LedTimer++;
			}
			// The cast with "as" gives null when this device does not implement ILedTg, and the
			// AvsEffect lookup further down would then throw.
			ILedTg iLedTg = this as ILedTg;
			// There is one frame per ring step. For example, MatrixX = 6 gives 4 frames (indices 0
			// to 3) and MatrixX = 7 gives 4 frames as well. Only indices 0 to 3 get ring pixels,
			// so any frames past index 3 stay all black.
			Color[][,] frames = new Color[region.MatrixX / 2 + 1][,];
			// MatrixColor is filled with the single colour on every call. The background pass
			// reads it, and Wave mode later overwrites it with the gradient.
			for (int i = 0; i < region.MatrixX; i++)
			{
				// MatrixColor is indexed [i, j] with i below MatrixX and j below MatrixY. The grid
				// must therefore be at least MatrixX by MatrixY, or this fill throws before any
				// frame is drawn.
				for (int j = 0; j < region.MatrixY; j++)
				{
					region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
				}
			}
			// Static mode draws every ring in the one colour picked on the first call.
			if (iLedTg.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
			{
				// Frame i holds ring step i, and every index from 0 to frames.Length - 1 gets a
				// frame in this branch. Indices above the highest drawn step get a frame that is
				// only black.
				for (int i = 0; i < frames.Length; i++)
				{
					// Each frame is a new array, so a frame stored in frames never shares memory
					// with another frame.
					Color[,] frame = new Color[region.MatrixX, region.MatrixY];
					// Color.FromRgb sets alpha to 255. That is why these untouched pixels match
					// the "#FF000000" test in the synced background pass and get filled there.
					Color color = Color.FromRgb(0, 0, 0);
					// Every pixel starts black, so a frame shows only the keys its own step
					// writes. Keys from earlier steps are not carried forward into wider rings.
					for (int k = 0; k < region.MatrixX; k++)
					{
						for (int l = 0; l < region.MatrixY; l++)
						{
							frame[k, l] = color;
						}
					}
					// With an even MatrixX the bloom is centred on key MatrixX / 2 - 1, so the
					// rings lean toward the lower half of the middle-key list.
					if (region.MatrixX % 2 == 0)
					{
						// Step 0 lights only the single centre key.
						if (i == 0)
						{
							// Frames are sized [MatrixX, MatrixY] but indexed [Row, Column], so
							// every stored Row must stay below MatrixX and every Column below
							// MatrixY. For MatrixX = 6 the centre is list entry 2.
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
						if (i == 1)
						{
							// Step 1 makes seven writes. For MatrixX = 6 it uses list entries 1, 2
							// and 3. Entry 1 lights its column and the one to the right, entry 2
							// lights columns -1 to +1, and entry 3 lights columns -1 and 0. When
							// two entries share a pixel, the later write keeps the same colour.
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
						// Each later step lights a wider diamond around the centre, reaching one
						// more column and one more middle-key row than the step before.
						if (i == 2)
						{
							// Step 2 makes nineteen writes over list entries MatrixX / 2 - 3 to
							// MatrixX / 2 + 1. For MatrixX = 6 those are entries 0 to 4. Entries 1
							// and 2 reach two columns out, and entries 0, 3 and 4 reach one.
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
						// This step is the widest ring; for an even matrix it also lights MatrixX
						// / 2 + 2.
						if (i == 3)
						{
							// Step 3 makes thirty writes. Entries MatrixX / 2 - 2 and MatrixX / 2
							// - 1 reach three columns out, which is where the ±3 column margin is
							// needed. For MatrixX = 6 that margin applies to entries 1 and 2.
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							// This single-column write reads list entry MatrixX / 2 + 2, entry 5
							// when MatrixX = 6. It is the highest index the method reads, so it
							// sets the minimum length of middleKeypositions.
							frame[middleKeypositions[region.MatrixX / 2 + 1 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
					}
					// With an odd MatrixX the centre key is MatrixX / 2. Only steps 0 to 2 are
					// drawn here, so frame index 3 stays all black.
					if (region.MatrixX % 2 != 0)
					{
						// The two parity tests exclude each other, so each frame runs exactly one
						// of the even or odd blocks. Which one runs depends only on MatrixX.
						if (i == 0)
						{
							// For MatrixX = 7, MatrixX / 2 is 3, so step 0 lights list entry 3
							// alone.
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
						if (i == 1)
						{
							// Step 1 makes seven writes over entries MatrixX / 2 - 1 to MatrixX /
							// 2 + 1, which are entries 2, 3 and 4 for MatrixX = 7. The shape leans
							// right: the centre entry reaches column +1, the lower entry reaches
							// column -1, and the upper entry reaches +1.
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
						if (i == 2)
						{
							// Step 2 makes seventeen writes over entries MatrixX / 2 - 2 to
							// MatrixX / 2 + 2, which are entries 1 to 5 for MatrixX = 7. It
							// reaches two columns out at most, so the odd layout needs only a
							// two-column margin.
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
							// List entry MatrixX / 2 + 2 is read here as well. For MatrixX = 7
							// that is entry 5, so the list needs six entries.
							frame[middleKeypositions[region.MatrixX / 2 + 1 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1 + 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
						}
					}
					// Frames that are not in a recognised mode are never assigned, so frames[k]
					// stays null for them.
					frames[i] = frame;
				}
			}
			else if (iLedTg.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
			{
				// The speed setting scales how far the gradient moves each call. With interval =
				// 30: speed 1 moves 20, speed 3 moves 45, and any other speed moves 30. The cast
				// to int truncates the result.
				int step;
				// Only speeds 1 and 3 are tested. Speed 2, and any value outside 1 to 3, falls
				// through to the unscaled interval.
				if (ledParam.Speed == 1)
				{
					// The product is computed in double and then truncated. For example, interval
					// = 31 gives 31 × 2 / 3 = 20.67, which becomes 20.
					step = (int)(interval * 2.0 / 3.0);
				}
				else if (ledParam.Speed == 3)
				{
					// interval = 31 gives 31 × 1.5 = 46.5, which truncates to 46. An interval of 0
					// gives a step of 0 at every speed, so the gradient stands still.
					step = (int)(interval * 3.0 / 2.0);
				}
				else
				{
					// The interval passes through unchanged, so with interval = 30 the Flag
					// advances by exactly 30 each call.
					step = interval;
				}
				// The step is added to WaveParam.Flag before GetGradient runs, so the gradient
				// moves on by this amount every call.
				region.LedDynamic.WaveParam.Flag += step;
				// A region Flag of 0 or 1 passes direction 0 to GetGradient. Any other Flag value
				// passes direction 1.
				if (region.Flag == 1 || region.Flag == 0)
				{
					// GetGradient refills WaveColors with MatrixY entries for this region's colour
					// table. The ring indices used below, MatrixY / 2 ± 3 and the fixed index 5,
					// must fall inside that range.
					LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, iLedTg.WaveColorTabel[region.ID]);
				}
				else
				{
					// Flag values such as 2 or -1 reach this call and use direction 1. Both calls
					// pass the same Flag and Idx by ref, so GetGradient can update them for the
					// next call.
					LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, iLedTg.WaveColorTabel[region.ID]);
				}
				// Wave mode builds the same ring shapes as Static, but takes each key's colour
				// from WaveColors by column offset from MatrixY / 2, so the gradient runs across
				// the keyboard horizontally.
				for (int i = 0; i < frames.Length; i++)
				{
					// Each Wave frame is also a new array, so no frame stored in frames shares
					// pixels with another frame.
					Color[,] frame = new Color[region.MatrixX, region.MatrixY];
					// The opaque black here matches the "#FF000000" test later, so unlit Wave
					// pixels are filled by the synced background exactly as in Static.
					Color color = Color.FromRgb(0, 0, 0);
					for (int m = 0; m < region.MatrixX; m++)
					{
						for (int n = 0; n < region.MatrixY; n++)
						{
							frame[m, n] = color;
						}
					}
					// The even and odd layouts centre on different list entries, MatrixX / 2 - 1
					// and MatrixX / 2. Each one also has its own set of WaveColors offsets.
					if (region.MatrixX % 2 == 0)
					{
						// The ring writes sit inside a MatrixY × MatrixX loop, so every frame is
						// repainted identically many times over. Only the final MatrixColor write
						// depends on x and y.
						for (int y = 0; y < region.MatrixY; y++)
						{
							for (int x = 0; x < region.MatrixX; x++)
							{
								if (i == 0)
								{
									// The centre key always takes the middle gradient entry. With
									// MatrixY = 20 that is WaveColors[10].
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
								}
								if (i == 1)
								{
									// A key at column offset d from its list entry takes
									// WaveColors[MatrixY / 2 + d]. With MatrixY = 20, the key one
									// column right takes WaveColors[11] whichever list entry it
									// belongs to.
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
								}
								if (i == 2)
								{
									// Step 2 lights the same nineteen positions as the Static even
									// step 2. It reads WaveColors from MatrixY / 2 - 2 to MatrixY
									// / 2 + 2, which is 8 to 12 for MatrixY = 20.
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
								}
								if (i == 3)
								{
									// Step 3 covers the same thirty positions as Static step 3. It
									// reads WaveColors from MatrixY / 2 - 3 to MatrixY / 2 + 3,
									// which is 7 to 13 for MatrixY = 20, so MatrixY must be at
									// least 6.
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1 - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1 + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1 + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									// The outermost key takes WaveColors[5] whatever the MatrixY
									// is, so it needs MatrixY > 5.
									frame[middleKeypositions[region.MatrixX / 2 + 1 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[5];
								}
								// MatrixColor takes the gradient by column, so the background pass
								// dims the moving gradient instead of the single colour.
								region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.WaveParam.WaveColors[y];
							}
						}
					}
					// The odd Wave layout is drawn for steps 0 to 2 only. As in Static, frame
					// index 3 keeps only its black fill and, later, its background.
					if (region.MatrixX % 2 != 0)
					{
						for (int y = 0; y < region.MatrixY; y++)
						{
							for (int x = 0; x < region.MatrixX; x++)
							{
								if (i == 0)
								{
									// For MatrixX = 7 and MatrixY = 20, list entry 3 is lit with
									// WaveColors[10].
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
								}
								if (i == 1)
								{
									// Step 1 lights the same seven positions as the Static odd
									// step 1. It reads only WaveColors entries MatrixY / 2 - 1 to
									// MatrixY / 2 + 1.
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
								}
								if (i == 2)
								{
									// Step 2 covers list entries MatrixX / 2 - 2 to MatrixX / 2 +
									// 2. It reads WaveColors from MatrixY / 2 - 2 to MatrixY / 2 +
									// 2, plus the fixed entry 5.
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 - 1].Row, middleKeypositions[region.MatrixX / 2 - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2].Row, middleKeypositions[region.MatrixX / 2].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1 + 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 - 1];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2];
									frame[middleKeypositions[region.MatrixX / 2 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[region.MatrixY / 2 + 1];
									// As in the even case, WaveColors[5] is fixed here and needs
									// MatrixY > 5.
									frame[middleKeypositions[region.MatrixX / 2 + 1 + 1].Row, middleKeypositions[region.MatrixX / 2 + 1 + 1].Column] = region.LedDynamic.WaveParam.WaveColors[5];
								}
								// The value depends only on y, so every pass leaves MatrixColor in
								// the same state. Each row x gets the same colour for column y:
								// with MatrixY = 20, every row's column 0 takes WaveColors[0].
								region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.WaveParam.WaveColors[y];
							}
						}
					}
					// Every Wave frame index is stored, including steps that drew nothing. frames
					// therefore holds no null entry after this branch.
					frames[i] = frame;
				}
			}
			else
			{
				// Any other effect leaves every frame null. The background pass below would then
				// throw a null reference when IsAvsBgSynced is set.
				_ = iLedTg.AvsEffect[ledParam.AvsMode];
			}
			// With a synced background, unlit pixels in every frame and the region background are
			// set to 30% of MatrixColor. For example, a colour of (200, 100, 50) becomes (60, 30,
			// 15).
			if (ledParam.IsAvsBgSynced)
			{
				// This pass walks the full MatrixX by MatrixY grid. It reads MatrixColor and
				// writes MatrixBgColor and LedFramMatrix, so all three grids need at least that
				// size.
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						// The frame loop is innermost, so each pixel is checked in every frame
						// before the next pixel is visited. Every frames[k] must be a non-null
						// array of at least MatrixX by MatrixY.
						for (int k = 0; k < frames.Length; k++)
						{
							// Only pixels still exactly opaque black are filled, so lit ring
							// pixels keep their full colour. A ring colour that is itself pure
							// black would also get the background fill.
							if (frames[k][i, j] == (Color)ColorConverter.ConvertFromString("#FF000000"))
							{
								// frames[k][i, j] is an array element, so setting its R field
								// changes the stored struct in place. Alpha stays at 255. The cast
								// truncates: a channel of 255 gives 76.5, which is stored as 76.
								frames[k][i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
								frames[k][i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3);
								frames[k][i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3);
							}
							// The background is written once per frame count, but always with the
							// same value, so repeating it has no effect.
							region.LedFramMatrix[i, j].R = (region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3));
							// Only R, G and B are assigned on both MatrixBgColor and
							// LedFramMatrix. Their alpha channels keep whatever value the grids
							// held before this call.
							region.LedFramMatrix[i, j].G = (region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3));
							region.LedFramMatrix[i, j].B = (region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3));
						}
					}
				}
			}
			else
			{
				// With no synced background, both the region frame and MatrixBgColor are cleared
				// to black, so the frames keep their black surroundings.
				Color black = Color.FromRgb(0, 0, 0);
				// This loop covers the same MatrixX by MatrixY grid as the synced pass, so both
				// branches leave every background pixel with a value.
				for (int i = 0; i < region.MatrixX; i++)
				{
					for (int j = 0; j < region.MatrixY; j++)
					{
						// Unlike the synced branch, this assigns whole Color values, so alpha is
						// also set to 255 in both grids. Each grid gets its own copy of the
						// struct.
						region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = black;
					}
				}
			}
			// A null obj skips the handoff, so the frames are built but never rendered on this
			// call.
			if (obj != null)
			{
				// A non-double[] obj becomes null here and is still passed on to the parser.
				double[] levels = obj as double[];
				// Only keyboard devices that are not also mice get the bloom data.
				if (!(this is IMouse) && this is IKeyboard)
				{
					// Besides the frames and MatrixBgColor, the parser gets the region itself, so
					// it can also reach LedFramMatrix and the other region state set above. levels
					// may be null here.
					ParseKeyboardAudioBloomData(region, levels, frames, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
				}
			}
			// The result is the same whether or not the frames were handed off, so a caller cannot
			// use it to tell whether anything was sent to the parser.
			return true;
		}
	}
}
