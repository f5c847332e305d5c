#include "game.h"
int main() { return game(); }
