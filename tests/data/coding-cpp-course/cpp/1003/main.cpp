#include <iostream>
int main() {
    // read a and b, print their sum
    return 0;
}
