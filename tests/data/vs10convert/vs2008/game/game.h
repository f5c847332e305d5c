inline int game() { return 0; }
