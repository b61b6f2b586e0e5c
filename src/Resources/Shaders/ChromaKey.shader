// Placeholder of the chroma-key shader of the video player: the stand-in renders nothing.
